/*
 * Tests the library against a SQLite database that each case builds from scratch. The constructor
 * makes a new temporary folder the current directory. Criar_Base_Dados lets Conexao_SQLite work
 * out the database folder, creates the schema from Assinatura.sql and inserts the rows. Dispose
 * closes the connection cached in Conexao_SQLite's private static field, restores the previous
 * folder and deletes the temporary one.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using Xunit;

namespace Framework.Tests
{
    /// <summary>
    /// A pasta atual e a conexão que Conexao_SQLite guarda são do processo todo: cada caso tem pasta nova e conexão nova.
    /// </summary>
    public class PelraRiaTestes : IDisposable
    {
        /// <summary>
        /// Read and written through reflection because the field is private and static, so it
        /// outlives any single test instance.
        /// </summary>
        private static readonly FieldInfo MConexao = typeof(Conexao_SQLite).GetField("MConexao", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly String Pasta_Anterior = Environment.CurrentDirectory;

        public PelraRiaTestes()
        {
            Environment.CurrentDirectory = Directory.CreateTempSubdirectory().FullName;
        }

        public void Dispose()
        {
            // The connection is closed and the field set to null before the folder is deleted, so
            // no disposed connection is left behind for the next case.
            Fechar_Conexao();
            String Pasta_Teste = Environment.CurrentDirectory;
            // The old directory is restored first because the temporary folder is still the
            // current directory until this line.
            Environment.CurrentDirectory = Pasta_Anterior;
            Directory.Delete(Pasta_Teste, true);
        }

        private static void Fechar_Conexao()
        {
            ((SQLiteConnection)MConexao.GetValue(null))?.Dispose();
            MConexao.SetValue(null, null);
        }

        /// <summary>
        /// Cria o banco no caminho que Conexao_SQLite.Verificar_Base_Dados monta, a partir de Assinatura.sql, com uma linha por Descricao_Maquina.
        /// </summary>
        private static void Criar_Base_Dados(params String[] Descricoes_Maquina)
        {
            // This must come before reading emb_path_bd, because the test takes the folder from
            // that field right after this call.
            Conexao_SQLite.Verificar_Base_Dados();
            String Pasta = (String)typeof(Conexao_SQLite).GetField("emb_path_bd", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Directory.CreateDirectory(Pasta);

            using (SQLiteConnection conexao = new SQLiteConnection("Data Source=" + Path.Combine(Pasta, "Facilit_bd.fd16") + ";"))
            {
                conexao.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assinatura.sql")), conexao))
                {
                    cmd.ExecuteNonQuery();
                }

                for (int i = 0; i < Descricoes_Maquina.Length; i++)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("insert into Assinatura (Codigo,Data_Ultima_Checagem,Descricao_Maquina) values (@Codigo,@Data_Ultima_Checagem,@Descricao_Maquina)", conexao))
                    {
                        // Row i gets an encrypted code and a check date on day 30 - i (row 0 on
                        // day 30, row 1 on day 29), so a 31st description would make an invalid
                        // day and throw.
                        cmd.Parameters.AddWithValue("@Codigo", MD5Crypt.Encrypt("outra maquina " + i));
                        cmd.Parameters.AddWithValue("@Data_Ultima_Checagem", MD5Crypt.Encrypt(new DateTime(2026, 11, 30 - i, 10, 20, 30).ToString()));
                        cmd.Parameters.AddWithValue("@Descricao_Maquina", Descricoes_Maquina[i]);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        [Fact]
        public void Status_Servico_sem_banco_instalado_recusa()
        {
            // The fresh temporary folder holds no database at all.
            Assert.False(new PelraRia().Status_Servico("SP"));
        }

        [Fact]
        public void Base_Dados_le_a_primeira_linha_de_Assinatura()
        {
            Criar_Base_Dados(MD5Crypt.Encrypt("Maquina 0"), MD5Crypt.Encrypt("Maquina 1"));
            Base_Dados objeto = new Base_Dados();

            // Only the first row is read, and its stored description is decrypted back to plain
            // text.
            Assert.Equal("Maquina 0", objeto.Descricao_Maquina());
            Assert.Equal(MD5Crypt.Encrypt("outra maquina 0"), objeto.Assinatura());
            Assert.Equal(new DateTime(2026, 11, 30, 10, 20, 30), objeto.Data_UltimaChecagem());
        }

        [Fact]
        public void Descricao_Maquina_nao_cifrada_da_vazio()
        {
            Criar_Base_Dados("Maquina 0");

            // The stored description was never encrypted, and the expected result is an empty
            // string.
            Assert.Equal("", new Base_Dados().Descricao_Maquina());
        }

        [Fact]
        public void Status_Servico_recusa_assinatura_de_outra_maquina_depois_de_perguntar_ao_vol()
        {
            Criar_Base_Dados(MD5Crypt.Encrypt("Maquina 0"));
            String Path_Anterior = Environment.GetEnvironmentVariable("PATH");
            String Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs"));
            try
            {
                // Taking the stubs folder out of PATH makes Status_Servico throw Win32Exception,
                // so it starts a program that it finds through PATH.
                Environment.SetEnvironmentVariable("PATH", Path_Anterior.Replace(Stubs, "/sem-stubs"));
                Assert.Throws<Win32Exception>(() => new PelraRia().Status_Servico("SP"));

                Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + Path_Anterior);
                Assert.False(new PelraRia().Status_Servico("SP"));
            }
            finally
            {
                // PATH belongs to the whole process, so it is restored even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("PATH", Path_Anterior);
            }
        }
    }
}
