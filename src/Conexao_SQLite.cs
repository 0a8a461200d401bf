/*
 * Keeps one shared SQLite connection to a database file in a folder under the 32-bit Program Files
 * directory, and reuses it across callers. Abrir_Conexao first calls Verificar_Base_Dados to set
 * the path, then returns the stored connection if open, reopens it if closed, or else builds a new
 * one.
 */
using System;
using System.IO;
using System.Data.SQLite;

namespace Framework
{
    internal static class Conexao_SQLite
    {
        private static SQLiteConnection MConexao;
        /// <summary>
        /// Set by Verificar_Base_Dados: the full file path when the file exists, otherwise only the
        /// folder path.
        /// </summary>
        private static string emb_path_bd;

        #region Abrir_Conexao
        internal static SQLiteConnection Abrir_Conexao()
        {
            Verificar_Base_Dados();
            try
            {
                // On the first call MConexao is null, so this access throws; the empty catch
                // swallows it and a new connection is built below.
                if (MConexao.State == System.Data.ConnectionState.Open)
                    return MConexao;
                else if (MConexao.State == System.Data.ConnectionState.Closed)
                {
                    MConexao.Open();
                    return MConexao;
                }
            }
            catch { }

            // Also reached when the state is neither Open nor Closed, such as Broken.
            MConexao = new SQLiteConnection("Data Source=" + emb_path_bd + ";");
            MConexao.Open();

            return MConexao;
        }
        #endregion

        #region Fechar_Conexao
        internal static void Fechar_Conexao()
        {
            MConexao.Close();
        }
        #endregion

        #region Verificar_Base_Dados
        internal static bool Verificar_Base_Dados()
        {
            Base_Dados Banco = new Base_Dados();
            string facilit_bd = "Facilit_bd.fd16";

            emb_path_bd = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Fidelidade Rural\");

            if (File.Exists(Path.Combine(emb_path_bd, facilit_bd)))
            {
                emb_path_bd = Path.Combine(emb_path_bd, facilit_bd);
                return true;
            }
            else
            {
                Exception ex = new Exception("Erro de conexão com o banco de dados");
                return false;
            }
        }
        #endregion
    }

}
