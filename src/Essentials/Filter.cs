/*
 * Holds the search text for each field, where "" means the field is not filtered; a new Filter
 * therefore matches every record.
 */
namespace db_client_new.Essentials
{
    public class Filter
    {

        public Filter() {
            Nomer = "";
            Model = "";
            Otryad = "";
            Otdel = "";
            Fio = "";
        }

        public string Nomer { get; set; }

        public string Model { get; set; }

        public string Otryad { get; set; }

        public string Otdel { get; set; }

        public string Fio { get; set; }

        //if filter is empty return true
        public bool isEmpty() {
            // A property set to null is not equal to "", so it makes the filter count as
            // non-empty.
            if (Nomer == "" && Model == "" && Otryad == "" && Otdel == "" && Fio == "") { return true; }
            return false;
        }

    }
}
