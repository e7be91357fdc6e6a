/*
 * Declares four named client states with fixed values from 0 to 3.
 */
namespace db_client_new.ClientModules
{
    public enum ClientState{
        start=0, stop=1, none=2,disconnect=3
    }
}
