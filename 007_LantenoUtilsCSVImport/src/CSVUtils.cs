/*
 * Reads contacts from a comma-delimited text file through the ACE OLE DB text driver, which treats
 * the file's folder as the data source and the file as a table. Each row's LastName and FirstName
 * cells become one CSVContact.
 */
using Lanteno.Utils.Interfaces.Interfaces3rdParty;
using System;
using System.Collections.Generic;

using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Data.Common;
using System.IO;
using Lanteno.Utils.Interfaces;

namespace Lanteno.Utils.CSVImport
{
    public class CSVUtils : ICSV
    {         
        public List<IContact> GetContactsFromCSV(string fullFileName)
        {
            List<IContact> contacts = new List<IContact>();

            string conStr;

            // Both the 64-bit and 32-bit process branches build the same connection string, and
            // HDR=YES makes the file's first line supply the column names.
            if (IntPtr.Size == 8)
            {

                conStr = "Provider=Microsoft.ACE.OLEDB.12.0; Data Source = " + Path.GetDirectoryName(fullFileName) + "; Extended Properties = \"Text;HDR=YES;FMT=Delimited(,)\"";

            }
            else
            {

                conStr = "Provider=Microsoft.ACE.OLEDB.12.0; Data Source = " + Path.GetDirectoryName(fullFileName) + "; Extended Properties = \"Text;HDR=YES;FMT=Delimited(,)\"";

            }

            using (OleDbConnection conn = new OleDbConnection(conStr))
            {
                conn.Open();

                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    // Closing brackets are removed from the file name so it stays inside the
                    // bracket-quoted table name, e.g. "a]b.csv" becomes "ab.csv".
                    cmd.CommandText = "SELECT * FROM [" + Path.GetFileName(fullFileName).Replace("]", "") + "]";

                    cmd.CommandType = CommandType.Text;

                    // CloseConnection makes disposing the reader also close conn.
                    using (OleDbDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        // GetOrdinal throws if the header lacks either column, so no list is
                        // returned for such a file.
                        var lastNameOrdinal = reader.GetOrdinal("LastName");
                        var firstNameOrdinal = reader.GetOrdinal("FirstName");

                        foreach (DbDataRecord item in reader)
                        {
                            IContact contact = new CSVContact();

                            // An empty cell (DBNull) gives "", and a cell the driver types as a
                            // number gives its text.
                            contact.LastName = Convert.ToString(item[lastNameOrdinal]);
                            contact.FirstName = Convert.ToString(item[firstNameOrdinal]);

                            // The space is kept even when a part is empty, e.g. FirstName "Ann"
                            // with an empty LastName gives "Ann ".
                            contact.FullName = contact.FirstName + " " + contact.LastName;

                            contacts.Add(contact);
                        }
                    }
                }
            }

            return contacts;
        }

                
    }
}
