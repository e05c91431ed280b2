using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using UniversalPatchFinder.Database;
using SampleTagger.Log;
using UniversalPatchFinder.model;
using UniversalPatchFinder.Utils;
using UniversalPatchFinder.Wait;

namespace UniversalPatchFinder.Stats {
	/// <summary>
	/// Interaction logic for StatsWindow.xaml
	/// </summary>
	public partial class StatsWindow : ChildWindow {
		// can be set asynchronously
		private bool abortRequested = false;
		public void Abort(bool value) { this.abortRequested = value; }

		/// <summary>
		/// Constructor
		/// </summary>
		public StatsWindow() : base() {
			InitializeComponent();

			// The model is a shared singleton, so results from an earlier window are cleared
			// before this one binds to it.
			StatsWindowModel.Instance.Libraries = null;
			StatsWindowModel.Instance.Statistics = null;
			StatsWindowModel.Instance.Total = null;
			StatsWindowModel.Instance.Count = null;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="libraries"></param>
		public StatsWindow(List<Library> libraries) : base() {
			InitializeComponent();

			StatsWindowModel.Instance.Libraries = libraries;
			StatsWindowModel.Instance.Statistics = null;
			StatsWindowModel.Instance.Total = null;
			StatsWindowModel.Instance.Count = null;
		}

		/// <summary>
		/// Close
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnClose_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		/// <summary>
		/// bring up wait window and run task
		/// </summary>
		public void CollectStatistics() {
			this.waitWindow = new WaitWindow();

			Thread thread = new Thread(new ThreadStart(this.CollectStatisticsThreadLoop));
			thread.Start();

			// Blocks here until the worker closes the wait window; the worker may already be
			// running, so waitWindow must be assigned before the thread starts.
			this.waitWindow.ShowDialog();
		}

		private WaitWindow waitWindow;
		public delegate void StatisticsCollected();

		/// <summary>
		/// called from wait thread
		/// </summary>
		private void CollectStatisticsThreadLoop() {
			DateTime start = DateTime.Now;
			try {
				string total;
				StatsWindowModel.Instance.Statistics = LibrariesDb.Instance.CollectStatistics(this.waitWindow, StatsWindowModel.Instance.Libraries, out total);
				StatsWindowModel.Instance.Total = total;

				// compute number of files analyzed
				long count = 0;
				// Statistics maps each category to its file count, so the sum is the total files
				// analysed, e.g. 3 + 5 gives "Count: 8 files".
				foreach (var item in StatsWindowModel.Instance.Statistics) {
					count += item.Value;
				}
				StatsWindowModel.Instance.Count = "Count: " + count + " files";
			} catch (Exception exc) {
				LibrariesDb.Instance.CheckFatalError(exc);
				Logger.Instance.Log(exc);
			} finally {
				DateTime now = DateTime.Now;
				// Keeps the wait window up for at least one second, so a fast count does not flash
				// it open and shut.
				if (now.Subtract(start).TotalSeconds < 1) {
					Thread.Sleep(1000);
				}
				// Reached even when counting fails, so the wait dialog is always released and
				// CollectStatistics returns.
				this.waitWindow.ThreadSafeClose();
				// Runs on the UI thread, since ShowDialog must be called from the thread that owns
				// this window; Invoke blocks this worker until the dialog closes.
				Dispatcher.Invoke(new StatisticsCollected(this.StatsWindow_OnStatisticsCollected));
			}
		}

		public void InitThenShow() {
			this.CollectStatistics();
		}

		/// <summary>
		/// show window once statistics are collected
		/// </summary>
		void StatsWindow_OnStatisticsCollected() {
			this.ShowDialog();
		}

		/// <summary>
		/// open window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ChildWindow_Loaded(object sender, RoutedEventArgs e) {
			// Binds the chart title and series to the shared model once the window is shown.
			DataContext = StatsWindowModel.Instance;
		}
	}
}
