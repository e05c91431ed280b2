namespace UniversalPatchFinder.model
{
    /// <summary>
    /// A row of the library database; Id stays null until the row is stored.
    /// </summary>
    public abstract class Entity : ViewModel
    {
        private long? id = null;

        public long? Id
        {
            get { return this.id; }
            set { this.id = value; NotifyPropertyChanged("Id"); }
        }
    }
}
