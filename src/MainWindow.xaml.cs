/*
 * Runs the main window. When the window is initialized, it builds the model and controller. It
 * then turns button clicks, search keystrokes and checkbox clicks into controller calls, and shows
 * what the model sends back. Search input is packed into a dictionary that holds one enable flag
 * and one text entry per field. Each IView method moves its update onto the UI thread through
 * Dispatcher.Invoke, so these methods can be called from other threads.
 */
using db_client_new.Essentials;
using db_client_new.Settings;
using db_client_new.Windows;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
namespace db_client_new
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IView
    {
        private Controller c;
        
        public MainWindow()
        {
            InitializeComponent();
        }

        private void b_search_Click(object sender, RoutedEventArgs e)
        {
            c.search(getSearchParameters());
        }

        /// <summary>
        /// The same text goes under all five field keys, so fields differ only by their enable
        /// flag. Each flag is the checkbox's bool? as a string: "True", "False", or an empty string
        /// when the state is null.
        /// </summary>
        private Dictionary<String, String> getSearchParameters()
        {
            var buffer = new Dictionary<String, String>();
            String message = tb_search.Text;
            buffer.Add(Controller.P_FIO_ENABLE, cb_search_fio.IsChecked.ToString());
            buffer.Add(Controller.P_FIO, message);
            buffer.Add(Controller.P_MODEL_ENABLE,cb_search_model.IsChecked.ToString());
            buffer.Add(Controller.P_MODEL, message);
            buffer.Add(Controller.P_NOMER_ENABLE, cb_search_nomer.IsChecked.ToString());
            buffer.Add(Controller.P_NOMER, message);
            buffer.Add(Controller.P_OTDEL_ENABLE, cb_search_otdel.IsChecked.ToString());
            buffer.Add(Controller.P_OTDEL, message);
            buffer.Add(Controller.P_OTRYAD_ENABLE, cb_search_otryad.IsChecked.ToString());
            buffer.Add(Controller.P_OTRYAD, message);
            return buffer;
        }

        /// <summary>
        /// Binds the list directly and, unlike the BindingList overload, leaves the record count
        /// text unchanged.
        /// </summary>
        public void fillTable(List<Record> recordSet)
        {
            Dispatcher.Invoke(() =>
            {
                grid.ItemsSource = recordSet;
            }
            );
        }

        public void fillTable(BindingList<Record> recordSet)
        {
            Dispatcher.Invoke(() =>
            {
                // Setting ItemsSource to null first makes the grid rebind even when the same
                // BindingList instance is passed again. Refresh then redraws rows whose items
                // changed in place.
                grid.ItemsSource = null;
                grid.ItemsSource = recordSet;
                grid.Items.Refresh();
            });
            // This call sits outside the Invoke because showSearchInfoMessage dispatches itself;
            // for example, 42 records show as "Записей: 42".
            showSearchInfoMessage("Записей: "+recordSet.Count);
        }

        public void showInfoMessage(String message)
        {
            // Invoke is synchronous, so the calling thread waits until the user closes the modal
            // box.
            Dispatcher.Invoke(() =>
            {
                MessageBox.Show(this, message, "Информация", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        public void showErrorMessage(String message)
        {
            Dispatcher.Invoke(()=>
            {
                MessageBox.Show(this, message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }

        public void showStatus(String message)
        {
            Dispatcher.Invoke(() =>
            {
                tb_connect_status.Text = message;
            });
        }

        private void b_add_Click(object sender, RoutedEventArgs e)
        {
            // A null result means no record was entered, so nothing is sent.
            Record r = this.ShowAddRecord();
            if (r != null)
            {
                c.addRecord(r);
            }
        }

        private void b_edit_Click(object sender, RoutedEventArgs e)
        {
            // The cast gives null when no row is selected, and then nothing happens.
            Record r = (Record)grid.SelectedItem;
            if (r != null)
            {
                Record edited = MessageDialogExtensions.ShowEditRecord(r, this);
                if (edited != null)
                {
                    c.editRecord(edited);
                }
            }
        }

        private void b_delete_Click(object sender, RoutedEventArgs e)
        {
            Record r = (Record)grid.SelectedItem;
            if (r != null)
            {
                // The record goes to the controller only after the user answers Yes.
                if (MessageBox.Show("Удалить запись?", "Удаление записи", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    c.deleteRecord(r);
                }
            }
        }

        private void tb_search_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing a key stops the pending live search. Releasing it starts a new one with the
            // text as it stands after the keystroke.
            c.stopLiveSearch();
        }

        private void tb_search_KeyUp(object sender, KeyEventArgs e)
        {
            c.startLiveSearch(getSearchParameters());
        }

        private void cb_search_otdel_Click(object sender, RoutedEventArgs e)
        {
            restartLiveSearch();
        }

        private void cb_search_fio_Click(object sender, RoutedEventArgs e)
        {
            restartLiveSearch();

        }

        private void cb_search_nomer_Click(object sender, RoutedEventArgs e)
        {
            restartLiveSearch();

        }

        private void cb_search_model_Click(object sender, RoutedEventArgs e)
        {
            restartLiveSearch();

        }

        private void cb_search_otryad_Click(object sender, RoutedEventArgs e)
        {
            restartLiveSearch();

        }

        /// <summary>
        /// Used by every field checkbox, so a pending live search is replaced by one that reads the
        /// changed enable flags.
        /// </summary>
        private void restartLiveSearch()
        {
            c.stopLiveSearch();
            c.startLiveSearch(getSearchParameters());
        }

        public void showMode(String message)
        {
            Dispatcher.Invoke(() =>
            {
                tb_mode.Text = message;
            });
        }

        public void showSearchInfoMessage(String message)
        {
            Dispatcher.Invoke(() =>
            {
                tb_search_info.Text = message;
            }
            );
        }

        public void clearSearchInfo()
        {
            showSearchInfoMessage("");
        }

        /// <summary>
        /// The Controller is created here, after InitializeComponent, so the handlers that use it
        /// only fire once it exists; the add, edit and delete buttons stay hidden unless the
        /// settings file gives the editor's access.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            // The model gets this window as its view before the controller exists, and connecting
            // starts only once both are built.
            Model m = Model.newInstance(this);
            c = Controller.newInstance(this,m);
            c.connect();
            // When the settings file has no access key, the comparison uses
            // ProgramSettings.APP_FOR_ALL_USER.
            if (FileSettings.newInstance(ProgramSettings.APP_SETTINGS).getIntValue("access", ProgramSettings.APP_FOR_ALL_USER) != ProgramSettings.APP_FOR_EDITOR)
            {
                b_add.Visibility = Visibility.Hidden;
                b_edit.Visibility = Visibility.Hidden;
                b_delete.Visibility = Visibility.Hidden;
            }
        }
    }
}
