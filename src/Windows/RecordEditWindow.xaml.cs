/*
 * Provides the modal form for one record. In edit mode the text boxes start from the given record;
 * in add mode they start empty and the record is null. On OK the form text goes through
 * Controller.validateRecord, and the window closes with DialogResult true only when that returns a
 * record.
 */
using db_client_new.Essentials;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace db_client_new.Windows
{
    /// <summary>
    /// Interaction logic for RecordEditWindow.xaml
    /// </summary>
    public partial class RecordEditWindow : Window
    {
        Record record;
        IView v;

        public RecordEditWindow(Record r,IView v)
        {
            InitializeComponent();
            this.v = v;
            record = r;
            Title = "Редактирование записи";
            fill();
        }

        public RecordEditWindow(IView v)
        {
            InitializeComponent();
            this.v = v;
            record = null;
            Title = "Добавление записи";
        }

        public Record getRecord() {
            return record;
        }

        void fill() {
            tb_fio.Text = record.Fio;
            tb_model.Text = record.Model;
            tb_nomer.Text = record.Nomer.ToString();
            tb_otdel.Text = record.Otdel;
            tb_otryad.Text = record.Otryad;
        }

        void fillRecordFromForm() {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data[Controller.P_FIO] = tb_fio.Text;
            data[Controller.P_MODEL] = tb_model.Text;
            data[Controller.P_NOMER] = tb_nomer.Text;
            data[Controller.P_OTDEL] = tb_otdel.Text;
            data[Controller.P_OTRYAD] = tb_otryad.Text;
            // An added record gets id 0, while an edited one keeps its id so the update finds its
            // row. The result is a new Record, so the one passed to the constructor is never
            // modified.
            data[Controller.P_ID] = record != null ? record.Id.ToString() : "0";
            record = Controller.validateRecord(data, v);
        }

        private void b_ok_Click(object sender, RoutedEventArgs e)
        {
            // The window stays open on a failed check, keeping the record being edited and its id.
            Record edited = record;
            fillRecordFromForm();
            if (record!=null) {
                this.DialogResult = true;
                this.Close();
            }
            else record = edited;
        }

        private void b_cancel_Click(object sender, RoutedEventArgs e)
        {
            // A false DialogResult makes ShowDialog return false, so the caller receives null.
            this.DialogResult = false;
            this.Close();
        }
    }
}
