/*
 * Declares settings lookups by key for integers and strings, each with a default.
 */
using System;

namespace db_client_new.Settings
{
    public interface ISettings
    {
        int getIntValue(String key,int defaultValue);
        String getStringValue(String key, String defaultValue);
    }
}
