/*
 * Holds the name, ID, type code, unit text and file-type code shown for one scan item. Every
 * setter stores its value and raises PropertyChanged so that bound views update, even when the new
 * value equals the old one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuaveTro.CPanSouShen.Models
{
    public  class FilesParamenter: INotifyPropertyChanged
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }
        private int _id;

        public int ID
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("ID"); }
        }
        private int _type;

        public int Type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged("Type"); }
        }
        private string _unit;

        public string Unit
        {
            get { return _unit; }
            set { _unit = value; OnPropertyChanged("Unit"); }
        }
        private int _filetype;

        public int fileType
        {
            get { return _filetype; }
            set { _filetype = value; OnPropertyChanged("fileType"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter passes its property name explicitly, and that name takes precedence.
        /// CallerMemberName fills in the name only when a caller leaves the argument out.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyname = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }

    }
}
