/*
 * Stores an employee picture in Config.Picture by reading the stream into bytes and binding them
 * as a VarBinary parameter. Nothing is written when the stream is null or EmployeeID has no value.
 * "OK" is returned in both cases, while database errors propagate to the caller.
 */
using DORVOLIO.Core;
using DORVOLIO.vb;

namespace DORVOLIO.Services
{
    public class 用户
    {
        public static string 更新(System.IO.Stream Image , int? EmployeeID)
        {
            if (Image != null && EmployeeID.HasValue)
            {
                string sqlCommandText = $"update Config set Picture = @Content Where EmployeeID={EmployeeID}";

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(MsSQL.ConnectionString))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sqlCommandText, con))
                    {
                        cmd.Parameters.Add("@Content", System.Data.SqlDbType.VarBinary).Value = Tools.StreamToBytes(Image);
                        con.Open();
                        cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }

            return "OK";
        }
    }
}
