/*
 * Copies a DataSet so that every column of every table holds strings and each null cell becomes an
 * empty string; the source DataSet is left unchanged.
 */
using System.Data;
using Core;
using System.Data.SqlClient;

namespace HotelBookingEngine
{
    public static class CheckDataSetNullColumn
    {
        public static DataSet GetDataSetNullColumns(DataSet dsHotel)
        {
            DataSet dsNullHotel = new DataSet();
            for (int i = 0; i <= (dsHotel.Tables.Count - 1); i++)
            {
                // Clone copies the schema without rows, and a column's DataType can only be
                // changed while it holds no data, so the retyping has to happen before ImportRow.
                DataTable tableNew = dsHotel.Tables[i].Clone();
                foreach (DataColumn column in tableNew.Columns)
                    column.DataType = typeof(string);
                foreach (DataRow dr in dsHotel.Tables[i].Rows)
                {
                    tableNew.ImportRow(dr);
                }
                foreach (DataRow dr in tableNew.Rows)
                {
                    for (int j = 0; j < tableNew.Columns.Count; j++)
                    {
                        tableNew.Columns[j].ReadOnly = false;
                        // DBNull.ToString() gives an empty string, so DBNull cells are caught here
                        // and become string.Empty. ReadOnly is cleared first because a cloned
                        // read-only column would reject the write.
                        if (string.IsNullOrEmpty(dr[j].ToString()))
                            dr[j] = string.Empty;
                    }
                }
                dsNullHotel.Tables.Add(tableNew);
            }
            return dsNullHotel;

        }
    }             
}
