/*
 * Declares what the model and window need from a view: tables of records, information and error
 * boxes, and status, mode and search info text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using db_client_new.Essentials;

namespace db_client_new
{
    public interface IView
    {
        void fillTable(List<Record> recordSet);
        void fillTable(BindingList<Record> recordSet);
        void showInfoMessage(String message);
        void showErrorMessage(String message);
        void showStatus(String message);
        void showMode(String message);
        void showSearchInfoMessage(String message);
        void clearSearchInfo();
        
    }
}
