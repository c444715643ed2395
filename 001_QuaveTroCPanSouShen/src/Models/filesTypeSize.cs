/*
 * Describes one file-type group for binding: its ID, numeric type code, display name, size text
 * and a selection flag. Each setter stores its field and raises PropertyChanged with a hard-coded
 * name. Renaming a property therefore means updating that string as well, or bindings stop
 * refreshing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuaveTro.CPanSouShen.Models
{
    public class filesTypeSize: INotifyPropertyChanged
    {
        private int _Id;

        public int Id
        {
            get { return _Id; }
            set { _Id = value; OnPropertyChanged("Id"); }
        }
        private int _fileType;

        public int fileType
        {
            get { return _fileType; }
            set { _fileType = value; OnPropertyChanged("fileType"); }
        }
        private string _typeName;

        public string typeName
        {
            get { return _typeName; }
            set { _typeName = value; OnPropertyChanged("typeName"); }
        }
        private string _typeSize;

        public string typeSize
        {
            get { return _typeSize; }
            set { _typeSize = value; OnPropertyChanged("typeSize"); }
        }
        private bool _IsSelected;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; OnPropertyChanged("IsSelected"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when a handler is subscribed, so updating an instance that
        /// nothing is bound to does no more than store the field.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyname = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }
    }
}
