/*
 * Reads and updates a single-table SQLite store named Assinatura, taking the first row each query
 * returns as the stored license record. Every method runs its command on the connection returned
 * by Conexao_SQLite.Abrir_Conexao. Dates and the machine description pass through MD5Crypt, so
 * they are stored as encrypted Base64 text. Readers use only the first row, while writers either
 * wipe and refill the table or update the rows that match a fixed machine description.
 * Controller.Checar_Abertura combines these reads into a pass/fail decision.
 */
using System;
using System.Linq;
using System.Data.SQLite;

namespace Framework
{
    class Base_Dados
    {
        /// <summary>
        /// Returns the Codigo column of the first row as stored, without decrypting it, so callers
        /// must compare it against an already-encrypted value. An empty table gives an empty
        /// string, and so does any exception, such as a missing table.
        /// </summary>
        internal String Assinatura()
        {
            String SQL = "select * from Assinatura";

            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(SQL, Conexao_SQLite.Abrir_Conexao()))
                {
                    // SQL is reused to hold the result, and clearing it once the command is built
                    // makes an empty table return "".
                    SQL = "";
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                SQL = dr["Codigo"].ToString();
                                break;
                            }
                        }
                    }
                }

                return SQL;
            }
            catch
            {
                SQL = "";
                return SQL;
            }
        }

        /// <summary>
        /// Deletes every row, then runs a parameterized insert twenty times in a loop. Each pass
        /// fills the columns with MD5Crypt.Encrypt of text built from the loop index, random
        /// five-digit numbers and the current time, which replaces the stored values with random
        /// encrypted text. Exceptions are not caught here.
        /// </summary>
        internal void Apagar_Assinatura()
        {
            String SQL = "";

            SQL = "delete from Assinatura";
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, Conexao_SQLite.Abrir_Conexao()))
            {
                cmd.ExecuteNonQuery();
            }

            Random rnd = new Random();
            SQL = "insert into Assinatura (Codigo,Data_Ultima_Abertura,Data_Ultima_Checagem,Descricao_Maquina,Descricao_HD,Descricao_Aleatoria) values (@Codigo,@Data_Ultima_Abertura,@Data_Ultima_Checagem,@Descricao_Maquina,@Descricao_HD,@Descricao_Aleatoria)";
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, Conexao_SQLite.Abrir_Conexao()))
            {
                for (int i = 0; i < 20; i++)
                {
                    cmd.Parameters.AddWithValue("@Codigo", MD5Crypt.Encrypt(i.ToString() + rnd.Next(10000, 99999).ToString() + i.ToString() + rnd.Next(10000, 99999).ToString()));
                    cmd.Parameters.AddWithValue("@Data_Ultima_Abertura", MD5Crypt.Encrypt(DateTime.Now.ToString() + i.ToString() + rnd.Next(1, 10).ToString()));
                    cmd.Parameters.AddWithValue("@Data_Ultima_Checagem", MD5Crypt.Encrypt(((rnd.Next(1, 10) + i).ToString() + DateTime.Now.ToString())));
                    cmd.Parameters.AddWithValue("@Descricao_Maquina", MD5Crypt.Encrypt(i.ToString() + rnd.Next(10000, 99999).ToString()));
                    cmd.Parameters.AddWithValue("@Descricao_HD", MD5Crypt.Encrypt(i.ToString() + rnd.Next(10000, 99999).ToString() + rnd.Next(10000, 99999).ToString() + rnd.Next(10000, 99999).ToString() + rnd.Next(10000, 99999).ToString() + rnd.Next(10000, 99999).ToString() + rnd.Next(10000, 99999).ToString() + rnd.Next(10000, 99999).ToString() + rnd.Next(10000, 99999).ToString() + rnd.Next(10000, 99999).ToString() + rnd.Next(10000, 99999).ToString() + rnd.Next(10000, 99999).ToString() + rnd.Next(10000, 99999).ToString()));
                    cmd.ExecuteNonQuery();
                }
            }

            return;
        }

        /// <summary>
        /// Decrypts the Data_Ultima_Checagem column of the first row and parses it with
        /// Convert.ToDateTime under the current culture. With no rows it returns default(DateTime),
        /// 1 January of year 1. Decryption or parse failures propagate to the caller.
        /// </summary>
        internal DateTime Data_UltimaChecagem()
        {
            DateTime Data;
            Data = new DateTime();

            String SQL = "select * from Assinatura";
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, Conexao_SQLite.Abrir_Conexao()))
            {
                using (SQLiteDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            Data = Convert.ToDateTime(MD5Crypt.Decript(dr["Data_Ultima_Checagem"].ToString()));
                            break;
                        }
                    }
                }
            }

            return Data;
        }

        /// <summary>
        /// Works like Data_UltimaChecagem but reads the Data_Ultima_Abertura column, with the same
        /// empty-table default and the same propagation of failures.
        /// </summary>
        internal DateTime Data_Ultima_Abertura()
        {
            DateTime Data;
            Data = new DateTime();
            
            String SQL = "select * from Assinatura";
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, Conexao_SQLite.Abrir_Conexao()))
            {
                using (SQLiteDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            Data = Convert.ToDateTime(MD5Crypt.Decript(dr["Data_Ultima_Abertura"].ToString()));
                            break;
                        }
                    }
                }
            }
            
            return Data;
        }

        /// <summary>
        /// Returns the decrypted machine description from the first row. An empty table or any
        /// exception gives an empty string, which Checar_Abertura treats as a failure.
        /// </summary>
        internal String Descricao_Maquina()
        {
            try
            {
                String SQL = "select * from Assinatura";
                using (SQLiteCommand cmd = new SQLiteCommand(SQL, Conexao_SQLite.Abrir_Conexao()))
                {
                    SQL = "";
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                SQL = MD5Crypt.Decript(dr["Descricao_Maquina"].ToString());
                                break;
                            }
                        }
                    }
                }

                return SQL;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes the encrypted current time into Data_Ultima_Abertura of rows whose
        /// Descricao_Maquina equals the literal. Rows holding any other value are left untouched,
        /// so the update can affect zero rows without raising an error.
        /// </summary>
        internal void Atualizar_Ultima_Abertura()
        {
            String SQL = "";

            SQL = "update Assinatura set Data_Ultima_Abertura = @Data_Ultima_Abertura where Descricao_Maquina = @Descricao_Maquina";
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, Conexao_SQLite.Abrir_Conexao()))
            {
                cmd.Parameters.AddWithValue("@Data_Ultima_Abertura", MD5Crypt.Encrypt(DateTime.Now.ToString()));
                cmd.Parameters.AddWithValue("@Descricao_Maquina", "12780165000131");
                cmd.ExecuteNonQuery();
            }

            return;
        }

        /// <summary>
        /// Same pattern for Data_Ultima_Checagem. Data_UltimaChecagem parses this text back with
        /// Convert.ToDateTime, so the culture used for writing and for reading must agree.
        /// </summary>
        internal void Atualizar_Ultima_Checagem()
        {
            String SQL = "";

            SQL = "update Assinatura set Data_Ultima_Checagem = @Data_Ultima_Checagem where Descricao_Maquina = @Descricao_Maquina";
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, Conexao_SQLite.Abrir_Conexao()))
            {
                cmd.Parameters.AddWithValue("@Data_Ultima_Checagem", MD5Crypt.Encrypt(DateTime.Now.ToString()));
                cmd.Parameters.AddWithValue("@Descricao_Maquina", "12780165000131");
                cmd.ExecuteNonQuery();
            }

            return;
        }
    }
}
