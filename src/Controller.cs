/*
 * Turns form input from the view into calls on the model. Search and live search build a Filter
 * from a string dictionary keyed by the P_ constants, while connect, disconnect and the record
 * edits pass straight through to IModel. The static validateRecord checks field lengths before a
 * Record is built, reports the first problem through the view, and returns null so the caller can
 * keep its dialog open. Instances come only from newInstance, which wraps the private constructor.
 */
using db_client_new.Essentials;
using System;
using System.Collections.Generic;

namespace db_client_new
{
    public class Controller
    {

        public static string P_MODEL_ENABLE="model_enable";
        public static string P_NOMER_ENABLE = "nomer_enable";
        public static string P_OTRYAD_ENABLE = "otryad_enable";
        public static string P_OTDEL_ENABLE = "otdel_enable";
        public static string P_FIO_ENABLE = "fio_enable";

        public static string P_MODEL = "model";
        public static string P_NOMER="nomer";
        public static string P_OTRYAD="otryad";
        public static string P_OTDEL="otdel";
        public static string P_FIO="fio";
        public static string P_ID = "id";


        IView v;
        IModel m;

        private Controller(IView v, IModel m) {
            this.v = v;
            this.m = m;
        }

        public static Controller newInstance(IView v,IModel m) {
            return new Controller(v, m);
        }

        public void search(Dictionary<string,string>parameters) {
            m.search(getFilterFromParameters(parameters));
        }

        /// <summary>
        /// Every *_enable key, and the value key of each enabled field, must be present, or the
        /// indexer throws KeyNotFoundException. bool.Parse accepts only "true" or "false" in any
        /// letter case and throws on anything else. A disabled field stays "", which DL treats as
        /// no condition. Example: fio_enable "True", fio "  abc " and the rest "False" give a
        /// filter with only Fio set, to "abc".
        /// </summary>
        Filter getFilterFromParameters(Dictionary<string,string>parameters) {
            Filter filter = new Filter();
            if (bool.Parse(parameters[P_MODEL_ENABLE])) filter.Model = parameters[P_MODEL].Trim();
            if (bool.Parse(parameters[P_NOMER_ENABLE])) filter.Nomer = parameters[P_NOMER].Trim();
            if(bool.Parse(parameters[P_OTRYAD_ENABLE])) filter.Otryad = parameters[P_OTRYAD].Trim();
            if(bool.Parse(parameters[P_OTDEL_ENABLE])) filter.Otdel = parameters[P_OTDEL].Trim();
            if(bool.Parse(parameters[P_FIO_ENABLE])) filter.Fio=parameters[P_FIO].Trim();
            return filter;
        }

        public void connect() {
            m.connect();
        }

        public void disconnect() {
            m.disconnect();
        }

        public void addRecord(Record r) {
            m.addRecord(r);
        }

        public void editRecord(Record r) {
            m.editRecord(r);
        }

        public void deleteRecord(Record r) {
            m.deleteRecord(r);
        }

        //validate data
        public static Record validateRecord(Dictionary<string, string> data,IView v) {
            // Checks run in the order Fio, Model, Nomer, Otdel, Otryad, and only the first failing
            // one is reported. A length of 255 still passes. Values are taken as given without
            // trimming, so trailing spaces count toward the limit. All five keys must be present;
            // only the id key may be missing.
            Record r = new Record();
            if (data[P_FIO].Length > 255) {
                //error
                v.showErrorMessage("ФИО должно быть короче 255 символов");
                return null;
            }
            r.Fio = data[P_FIO];
            if (data[P_MODEL].Length > 255) {
                //error
                v.showErrorMessage("Название модели должно быть короче 255 символов");
                return null;
            }
            r.Model = data[P_MODEL];
            // Nomer is the only field that may not be empty.
            if (data[P_NOMER].Length == 0|| data[P_NOMER].Length> 255) {
                //error
                v.showErrorMessage("Номер не может быть пустым и длиннее 255 символов");
                return null;
            }
            r.Nomer = data[P_NOMER];
            if (data[P_OTDEL].Length > 255) {
                //error
                v.showErrorMessage("Название отдела должно быть короче 255 символов");
                return null;
            }
            r.Otdel = data[P_OTDEL];
            if (data[P_OTRYAD].Length > 255) {
                //error
                v.showErrorMessage("Название отрядо должно быть короче 255 символов");
                return null;
            }
            r.Otryad = data[P_OTRYAD];
            // A missing id leaves 0. A non-numeric id shows a message and returns null.
            if (data.ContainsKey(P_ID)) {
                try {
                    r.Id = int.Parse(data[P_ID]);
                }
                catch (Exception) {
                    v.showErrorMessage("Идентификатор должен быть числом");
                    return null;
                }
            }
            return r;
        }

        public void startLiveSearch(Dictionary<string, string> parameters) {
            m.startLiveSearch(getFilterFromParameters(parameters));
        }

        public void stopLiveSearch() {
            m.stopLiveSearch();
        }
    }
}
