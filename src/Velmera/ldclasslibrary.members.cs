using Oracle.ManagedDataAccess.Client;

namespace Velmera
{
    //---------------------- SESSION OF LD CLASS LIBRARY, FILLED IN BY THE CALLER ------------------------//
    public partial class ldclasslibrary
    {
        public OracleConnection gcConn = new OracleConnection();
        public OracleDataAdapter moDataadapter;
        public string gcErrormessage;
        public string gcFirmnumber;
        public string gcUserid;
        public string gcLoginipaddress;
        public string gcFinancialyear;
    }
}
