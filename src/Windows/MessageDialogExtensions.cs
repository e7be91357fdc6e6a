/*
 * Opens a modal RecordEditWindow for editing or adding a record. Returns the validated Record when
 * the user confirms with OK, or null otherwise.
 */
using db_client_new.Essentials;

namespace db_client_new.Windows
{
    /// <summary>
    /// Extensions for MessageDialog.
    /// </summary>
    public static class MessageDialogExtensions
    {
        /// <summary>
        /// Not an extension method. The returned Record is a new object, so r itself stays
        /// unchanged.
        /// </summary>
        public static Record ShowEditRecord(Record r, IView v) {
            RecordEditWindow window = new RecordEditWindow(r,v);
            if (window.ShowDialog() == true) {
                return window.getRecord();
            }
            else return null;
        }

        public static Record ShowAddRecord(this IView v) {
            RecordEditWindow window = new RecordEditWindow(v);
            if (window.ShowDialog() == true) {
                return window.getRecord();
            }
            else return null;
        }
    }
}
