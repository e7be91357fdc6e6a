/*
 * Represents one table row as a bindable object. Each property setter raises PropertyChanged with
 * its own name, so bound controls update. The static strings hold the table and column names that
 * DL builds its SQL from.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace db_client_new.Essentials
{
    public class Record : INotifyPropertyChanged
    {
        /// <summary>
        /// DL puts this name in brackets in FROM clauses but uses it bare as a prefix in filter
        /// conditions.
        /// </summary>
        public static string TABLE_NAME = "table";
        public static string ID="id";
        public static string NOMER="nomer";
        public static string MODEL="model";
        public static string OTRYAD="otryad";
        public static string OTDEL="otdel";
        public static string FIO="fio";

        //PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills info with the calling property's name, so setters pass no
        /// argument. With no subscribers, nothing is raised.
        /// </summary>
        private void notifyPropertyChanged([CallerMemberName]string info = "") {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        int _id = 0;
        string _nomer = "";
        string _model = "";
        string _otryad = "";
        string _otdel = "";
        string _fio = "";

        /// <summary>
        /// Repeats the field initializers, so a new Record has id 0 and every text field set to ""
        /// rather than null.
        /// </summary>
        public Record() {
            _id = 0;
            _nomer = "";
            _model = "";
            _fio = "";
            _otdel = "";
            _otryad = "";
        }

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                // Assigning the current value returns early, so no PropertyChanged is raised. The
                // other setters follow the same pattern, and strings are compared by value.
                if (value == _id) return;
                _id = value;
                notifyPropertyChanged();
            }
        }
        public string Nomer
        {
            get
            {
                return _nomer;
            }
            set
            {
                if (value == _nomer) return;
                _nomer = value;
                notifyPropertyChanged();
            }
        }
        public string Model
        {
            get
            {
                return _model;
            }
            set
            {
                if (value == _model) return;
                _model = value;
                notifyPropertyChanged();
            }
        }
        public string Otryad
        {
            get
            {
                return _otryad;
            }
            set
            {
                if (value == _otryad) return;
                _otryad = value;
                notifyPropertyChanged();
            }
        }
        public string Otdel
        {
            get
            {
                return _otdel;
            }
            set
            {
                if (value == _otdel) return;
                _otdel = value;
                notifyPropertyChanged();
            }
        }
        public string Fio
        {
            get
            {
                return _fio;
            }
            set
            {
                if (value == _fio) return;
                _fio = value;
                notifyPropertyChanged();
            }
        }
    }
}
