using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SampleTagger.Parsers
{
	//https://reason.propellerheads.se/dev/rex/index.html#_TOC_REXInfo
	/// <summary>
	/// Rex API wrapper
	/// </summary>
	public class RexAPI
	{
		/// <summary>
		/// Pack = 1 with Int32 fields gives 36 bytes with no padding; that size is passed to
		/// REXGetInfo, so field order and types must match the library.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct REXInfo
		{
			public Int32 fChannels;
			public Int32 fSampleRate;
			public Int32 fSliceCount;
			public Int32 fTempo;
			public Int32 fOriginalTempo;
			public Int32 fPPQLength;
			public Int32 fTimeSignNom;
			public Int32 fTimeSignDenom;
			public Int32 fBitDepth;
		};

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct REXSliceInfo
		{
			public Int32 fPPQPos;
			public Int32 fSampleLength;
		};

		/// <summary>
		/// Embeds REXSliceInfo by value, so its two fields lead the layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct StretchedREXSliceInfo
		{
			public REXSliceInfo sliceinfo;
			public Int32 fNewSampleLength;
			public Int32 fSampleOffset;
		};

		/// <summary>
		/// Only kREXError_NoError means success; the other codes are failures.
		/// </summary>
		public class REXError
		{
			public static Int32 kREXError_NoError				                = 1;    // Operation was successful.
			public static Int32 kREXError_OperationAbortedByUser              = 2;    // Operation was aborted by user.
			public static Int32 kREXError_NoCreatorInfoAvailable              = 3;    // Call to REXGetCreatorInfo failed because there was no creator info available in the API
			                                                                          // The rest of the return values are for debug only and applications should be prepared to handle them.
			public static Int32 kREXError_NotEnoughMemoryForDLL               = 100;  // You need more memory to run application.
			public static Int32 kREXError_UnableToLoadDLL		              = 101;  // Unable to load a DLL needed for bitmap resources.
			public static Int32 kREXError_DLLTooOld			                  = 102;  // A DLL is an old version.
			public static Int32 kREXError_DLLNotFound			              = 103;  // A DLL is missing.
			public static Int32 kREXError_APITooOld		                      = 104;  // The REX API has been upgrade to a newer version.
			public static Int32 kREXError_OutOfMemory		                  = 105;  // There was a memory error during operation.
			public static Int32 kREXError_FileCorrupt                         = 106;  // The in memory image of the file was corrupt.
			public static Int32 kREXError_REX2FileTooNew                      = 107;  // This error message has NEVER been used. Future versions of the API.
			public static Int32 kREXError_FileHasZeroLoopLength               = 108;  // The Loop.Info file contains a loop length of 0, and was probably entered manually.
			public static Int32 kREXError_OSVersionNotSupported                 = 109;  // The current OS version is not supported by the REX DLL.
			public static Int32 kREXImplError_DLLNotLoaded			          = 200; // Illegal function call. Need to load the DLL before calling the function.
			public static Int32 kREXImplError_DLLAlreadyLoaded		          = 201; // Illegal function call. DLL is already loaded and cannot be loaded again.
			public static Int32 kREXImplError_InvalidHandle                   = 202;
			public static Int32 kREXImplError_InvalidSize                     = 203;
			public static Int32 kREXImplError_InvalidArgument                 = 204;
			public static Int32 kREXImplError_InvalidSlice                    = 205;
			public static Int32 kREXImplError_InvalidSampleRate               = 206;
			public static Int32 kREXImplError_BufferTooSmall                  = 207;
			public static Int32 kREXImplError_IsBeingPreviewed                = 208;
			public static Int32 kREXImplError_NotBeingPreviewed               = 209;
			public static Int32 kREXImplError_InvalidTempo                    = 210;
			public static Int32 kREXError_Undefined                           = 666;
			
		};
		public class REXCallbackResult
		{
			public static Int32 kREXCallback_Abort             = 1;   // Operation is cancelled.
			public static Int32 kREXCallback_Continue          = 2;   // Operation should continue.
		};
		///https://play.golang.org/p/LvCUs4_Rhf
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate byte TDLLOpenProc();
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void TDLLCloseProc();
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int REXCreateCallback(int percentFinished, IntPtr param);
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int TREXCreateProc(ref IntPtr handle, IntPtr data, int size, [MarshalAs(UnmanagedType.FunctionPtr)] REXCreateCallback callback, IntPtr param);
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void TREXDeleteProc(ref IntPtr handle);
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int TREXGetInfoProc(IntPtr handle, int infosize, ref REXInfo info);
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int TREXGetSliceInfoProc(IntPtr handle, int slice, int infosize, ref REXSliceInfo info);
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int TREXRenderSliceProc(IntPtr handle, int sliceIndex, int bufferFrameLength, IntPtr[] outputBuffers);
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int TREXSetOutputSampleRateProc(IntPtr handle, Int64 outputSampleRate);
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int TREXSetPreviewTempoProc(IntPtr handle, Int64 tempo);
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int TREXStartPreviewProc(IntPtr handle);
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int TREXStopPreviewProc(IntPtr handle);
		
		/// <summary>
		/// PPQ ticks per quarter note, used to turn fPPQLength into beats.
		/// </summary>
		private static float TICKPERQUARTER = 15360.0f;
		
		private const string kDLLOpenProcName = "Open";
		private const string kDLLCloseProcName = "Close";
		private const string kREXCreateProcName = "REXCreate";
		private const string kREXDeleteProcName = "REXDelete";
		private const string kREXGetInfoProcName = "REXGetInfo";
		private const string kREXGetInfoFromBufferProcName = "REXGetInfoFromBuffer";
		private const string kREXGetCreatorInfoProcName = "REXGetCreatorInfo";
		private const string kREXGetSliceInfoProcName = "REXGetSliceInfo";
		private const string kREXSetOutputSampleRateProcName = "REXSetOutputSampleRate";
		private const string kREXRenderSliceProcName = "REXRenderSlice";
		private const string kREXStartPreviewProcName = "REXStartPreview";
		private const string kREXStopPreviewProcName = "REXStopPreview";
		private const string kREXRenderPreviewBatchProcName = "REXRenderPreviewBatch";
		private const string kREXSetPreviewTempoProcName = "REXSetPreviewTempo";

		private TDLLOpenProc tDLLOpenProc;
		
		private TDLLCloseProc tDLLCloseProc;
		
		private TREXCreateProc tREXCreateProc;
		
		private TREXDeleteProc tREXDeleteProc;
		
		private TREXGetInfoProc tREXGetInfoProc;
		
		private TREXGetSliceInfoProc tREXGetSliceInfoProc;
		
		private TREXRenderSliceProc tREXRenderSliceProc;
		
		private TREXStartPreviewProc tREXStartPreviewProc;
		
		private TREXStopPreviewProc tREXStopPreviewProc;
		
		private TREXSetOutputSampleRateProc tREXSetOutputSampleRateProc;
		
		private TREXSetPreviewTempoProc tREXSetPreviewTempoProc;
		
		// google: "REXAPIDLL.dll download"
		[DllImport("kernel32.dll")]
		private static extern IntPtr LoadLibrary(string dllToLoad);
		
		
		// pb accessing lib call renderslice: https://www.reddit.com/r/reaper/comments/718vcj/how_to_get_reaper_to_have_dewrex_work_in_sandboxie/ 
		//Reaper's via a REXLib.DLL which is a third-party library which allows them to process a Rex file.
		//REXlib.dll is 32-bit only, at least at time of writing this answer.  Since Reaper.exe is running 64-bit, there's the mismatch, unless you got the free 64-bit version of Reaper from Reaper's website.
		//"REX Shared Library.dll"-> http://propellerheads-reason.cachefly.net/programs/7_0_x/REX_API_7_0_0.zip 
		
		[DllImport("kernel32.dll")]
		private static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
		
		[DllImport("kernel32.dll")]
		private static extern bool FreeLibrary(IntPtr hModule);
		
		//Parameter Type
		//int*	Pointer to an unitizialized handle (void *). The handle must be 0 and receives the open handle after the call.
		//float*	Pointer to an array of float pointers (float **), each pointer to the start of a mono buffer.
		//BitDepthInfo*	Pointer to a structure, the members must be initialized before the call. 
		
		
		private IntPtr REXAPIHandle = IntPtr.Zero;
		
		private REXInfo currenREXInfo;
		
		private IntPtr rexhandle = IntPtr.Zero;
		
		private byte[] data;

		private string currentFilename;

		private void Log(string msg)
		{
			Console.WriteLine (msg);
		}

		/// <summary>
		/// Must succeed before any other call, since the delegates used below are bound here.
		/// Returns false if the DLL cannot load or its Open entry fails; entry points are not
		/// checked one by one.
		/// </summary>
		public bool Open()
		{
			REXAPIHandle = LoadLibrary("REX Shared Library.dll");
			if(REXAPIHandle == IntPtr.Zero)
			{
				return false;
			}
			IntPtr ip_Open        = GetProcAddress(REXAPIHandle, kDLLOpenProcName);
			IntPtr ip_Close       = GetProcAddress(REXAPIHandle, kDLLCloseProcName);
			IntPtr ip_REXCreate   = GetProcAddress(REXAPIHandle, kREXCreateProcName);
			IntPtr ip_REXDelete   = GetProcAddress(REXAPIHandle, kREXDeleteProcName);
			IntPtr ip_REXGetInfo  = GetProcAddress(REXAPIHandle, kREXGetInfoProcName);
			IntPtr ip_REXGetSliceInfo = GetProcAddress(REXAPIHandle, kREXGetSliceInfoProcName);
			IntPtr ip_REXRenderSlice = GetProcAddress(REXAPIHandle, kREXRenderSliceProcName);
			IntPtr ip_REXStartPreview = GetProcAddress(REXAPIHandle, kREXStartPreviewProcName);
			IntPtr ip_REXStopPreview = GetProcAddress(REXAPIHandle, kREXStopPreviewProcName);
			IntPtr ip_REXSetOutputSampleRate = GetProcAddress(REXAPIHandle, kREXSetOutputSampleRateProcName);
			IntPtr ip_REXSetPreviewTempo = GetProcAddress(REXAPIHandle, kREXSetPreviewTempoProcName);
			
			tDLLOpenProc = (TDLLOpenProc) Marshal.GetDelegateForFunctionPointer(ip_Open, typeof(TDLLOpenProc));
			tDLLCloseProc = (TDLLCloseProc) Marshal.GetDelegateForFunctionPointer(ip_Close, typeof(TDLLCloseProc));
			tREXCreateProc = (TREXCreateProc) Marshal.GetDelegateForFunctionPointer(ip_REXCreate, typeof(TREXCreateProc));
			tREXDeleteProc = (TREXDeleteProc) Marshal.GetDelegateForFunctionPointer(ip_REXDelete, typeof(TREXDeleteProc));
			tREXGetInfoProc = (TREXGetInfoProc) Marshal.GetDelegateForFunctionPointer(ip_REXGetInfo, typeof(TREXGetInfoProc));
			tREXGetSliceInfoProc = (TREXGetSliceInfoProc) Marshal.GetDelegateForFunctionPointer(ip_REXGetSliceInfo, typeof(TREXGetSliceInfoProc));
			tREXRenderSliceProc = (TREXRenderSliceProc) Marshal.GetDelegateForFunctionPointer(ip_REXRenderSlice, typeof(TREXRenderSliceProc));
			tREXStartPreviewProc = (TREXStartPreviewProc) Marshal.GetDelegateForFunctionPointer(ip_REXStartPreview, typeof(TREXStartPreviewProc));
			tREXStopPreviewProc = (TREXStopPreviewProc) Marshal.GetDelegateForFunctionPointer(ip_REXStopPreview, typeof(TREXStopPreviewProc));
			tREXSetOutputSampleRateProc = (TREXSetOutputSampleRateProc) Marshal.GetDelegateForFunctionPointer(ip_REXSetOutputSampleRate, typeof(TREXSetOutputSampleRateProc));
			tREXSetPreviewTempoProc = (TREXSetPreviewTempoProc) Marshal.GetDelegateForFunctionPointer(ip_REXSetPreviewTempo, typeof(TREXSetPreviewTempoProc));

			// The library's own initialisation, which every REX call needs.
			return tDLLOpenProc() != 0;
		}

		/// <summary>
		/// Reloads only when the name changes; asking again for the current file keeps the loaded one.
		/// </summary>
		bool LoadREXFile(string filename)
		{
			if(currentFilename!=filename)
			{
				// The previous handle is released before the new file is read, so only one file is
				// open at a time.
				CloseCurrentREXFile();
				try
				{
					if(LoadREXFile(File.ReadAllBytes(filename)))
					{
						currentFilename = filename;
						return true;
					}
				}
				catch(Exception e)
				{
					Log(e.ToString());
				}
			}
			return currentFilename == filename;
		}
		/// <summary>
		/// The buffer is pinned only during REXCreate; data keeps the array referenced until the
		/// handle is closed.
		/// </summary>
		unsafe bool LoadREXFile(byte[] rexFileData)
		{
			try
			{
				data = rexFileData;
				// An empty array throws here, and the catch returns false.
				fixed(byte* t = &data[0])
				{
					IntPtr ptr = new IntPtr(t);
					// CreateCallback is passed as a temporary delegate; it is called only during
					// REXCreate, so it need not outlive this call.
					var result = this.tREXCreateProc(ref rexhandle, ptr, data.Length, CreateCallback, IntPtr.Zero);
					
					if( result == REXError.kREXError_NoError) {
						result = this.tREXGetInfoProc(rexhandle, Marshal.SizeOf(this.currenREXInfo), ref currenREXInfo);
						if( result == REXError.kREXError_NoError) {
							return true;
						}
					}
				}
			}
			catch(Exception e)
			{
				Log(e.ToString());
			}
			return false;
		}
		/// <summary>
		/// Returns null when loading fails. Results come from the REXInfo read at load time.
		/// </summary>
		public SampleFileInfo GetInfo(string REXfilename)
		{
			if(!LoadREXFile(REXfilename))
			{
				return null;
			}

			SampleFileInfo info = new SampleFileInfo();

			// Example: fPPQLength 122880 / 15360 gives 8 beats.
			var beats = (int) (this.currenREXInfo.fPPQLength / TICKPERQUARTER);
			// Bars are beats divided by the numerator; 6 beats in 3/4 give 2. A zero numerator
			// throws.
			var nbars = beats / this.currenREXInfo.fTimeSignNom;

			info.AddField(PredefinedPatchAttribute.BITDEPTH, this.currenREXInfo.fBitDepth);
			info.AddField(PredefinedPatchAttribute.NB_CHANNELS, this.currenREXInfo.fChannels);
			// Tempos are stored times 1000, so 120000 reads as 120.
			info.AddField(PredefinedPatchAttribute.ORIGINAL_TEMPO, this.currenREXInfo.fOriginalTempo/ 1000.0f);
			info.AddField(PredefinedPatchAttribute.TEMPO, this.currenREXInfo.fTempo/ 1000.0f);
			info.AddField(PredefinedPatchAttribute.SAMPLERATE, this.currenREXInfo.fSampleRate);
			info.AddField(PredefinedPatchAttribute.TIME_SIGNATURE, this.currenREXInfo.fTimeSignNom+"/"+this.currenREXInfo.fTimeSignDenom);
			info.AddField(PredefinedPatchAttribute.BARS, nbars);
			info.AddField(PredefinedPatchAttribute.BEATS, beats);
			return info;
		}
		
		/// <summary>
		/// Resets rexhandle so a second close does not delete again.
		/// </summary>
		void CloseCurrentREXFile()
		{
			if(rexhandle != IntPtr.Zero)
			{
				this.tREXDeleteProc(ref rexhandle);
				rexhandle = IntPtr.Zero;
				data = null;
				currentFilename = null;
			}
		}
		/// <summary>
		/// Releases the open file and closes the library before unloading the DLL, since REXDelete
		/// and Close live in it.
		/// </summary>
		public void Close()
		{
			CloseCurrentREXFile();
			if(REXAPIHandle != IntPtr.Zero)
			{
				this.tDLLCloseProc();
				FreeLibrary(REXAPIHandle);
				REXAPIHandle = IntPtr.Zero;
			}
		}
		private int CreateCallback(int percentFinished, IntPtr param)
		{
			return REXCallbackResult.kREXCallback_Continue;
		}

		public static bool isRexFile(string filename)
		{
			return filename.ToLower().EndsWith(".rx2")
				|| filename.ToLower().EndsWith(".rex")
				|| filename.ToLower().EndsWith(".rcy");
		}
	}
}
