// Stand-in for the OleDb classes (System.Data.OleDb) that 代入公司表格 calls to read the maker table 宏素材\RDM.dll
// through the ACE provider; Mono does not implement OleDb, and its OleDbConnection throws from its finalizer, which ends
// the program. The ACE provider is not on this machine: Open fails as it does where the provider is not installed, so
// the caller's catch gives no maker name, and nothing is left to finalize. Being in the program's namespace, these
// classes are found before those of System.Data.OleDb.
using System;
using System.Data;

namespace WindowsFormsApplication1
{
    internal class OleDbConnection
    {
        public OleDbConnection(string connectionString) { }

        public ConnectionState State { get { return ConnectionState.Closed; } }

        public void Open() { throw new InvalidOperationException("The 'Microsoft.Ace.OleDb.12.0' provider is not registered on the local machine."); }

        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions) { throw new InvalidOperationException(); }

        public void Close() { }
    }

    internal class OleDbDataAdapter
    {
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection) { }

        public int Fill(DataSet dataSet) { throw new InvalidOperationException(); }
    }
}
