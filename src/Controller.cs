/*
 * Decides whether the program may run by combining the local signature table, the volume serial
 * printed by the vol command, a file fetched over FTP and a retry counter kept under the temp
 * directory. Checar_Abertura is the entry point: it compares an encrypted fingerprint with the
 * stored Codigo, then, depending on the stored check date, either confirms online through
 * Servico_Liberacao or just records the opening. A failed online confirmation increments the
 * counter in baixardll.chk. A success rewrites that file with a marker text that later parses as
 * zero.
 */
using System;
using System.Diagnostics;
using System.Data.SQLite;
using System.IO;

namespace Framework
{
    class Controller
    {
        /// <summary>
        /// When the interop library is absent, writes the embedded x86 SQLite copy into a
        /// SQLite.Interop.dll.x86 folder under the current directory. An existing file is kept as
        /// it is.
        /// </summary>
        private void Extrair_DLL_Respaldo()
        {
            string DiretorioDLL = Path.Combine(Environment.CurrentDirectory, "SQLite.Interop.dll.x86");
            string ArquivoDLL = Path.Combine(DiretorioDLL, "SQLite.Interop.dll");
            if (!File.Exists(ArquivoDLL))
            {
                if (!Directory.Exists(DiretorioDLL))
                    Directory.CreateDirectory(DiretorioDLL);
                File.WriteAllBytes(ArquivoDLL, Framework.Properties.Resources.x86_SQLite_Interop);
            }
        }

        /// <summary>
        /// Runs vol without a shell and captures its output. The loop overwrites strOutput with
        /// each space-separated token in turn, so the result is the last token, trimmed; output
        /// ending "is 1A2B-3C4D\r\n" gives "1A2B-3C4D".
        /// </summary>
        private String GetHDDSerialNumber()
        {
            string _info = string.Empty;

            using (Process p = new Process())
            {
                string cmdResult = string.Format("", new object[0]);
                ProcessStartInfo pinfo = p.StartInfo;
                pinfo.FileName = @"vol";
                pinfo.WindowStyle = ProcessWindowStyle.Minimized;
                pinfo.Arguments = cmdResult;
                pinfo.RedirectStandardOutput = true;
                pinfo.UseShellExecute = false;
                p.Start();
                
                string strOutput = p.StandardOutput.ReadToEnd();
                

                try
                {
                   String[] itens = strOutput.Split(' ');
                   for (int i = 0; i < itens.Length; i++)
                   {
                       strOutput = itens[i].Trim();
                   }
                }
                catch
                {
                    new Exception("Ocorreu um problema ao tentar recuperar o serial do hardware, entrar em contato com o suporte Bridevia.");
                }

                _info = strOutput;
            }
            
            return _info.Trim();
        }

        /// <summary>
        /// Kills the first running process whose name matches p, ignoring case, and then stops, so
        /// later matches keep running.
        /// </summary>
        private void Fechar_Programa(string p)
        {
            System.Diagnostics.Process[] processlist = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process theprocess in processlist)
            {
                if (theprocess.ProcessName.ToUpper().Equals(p.ToUpper()))
                {
                    theprocess.Kill();
                    break;
                }
            }
        }

        /// <summary>
        /// Fails when the stored machine description is empty or the stored Codigo differs from the
        /// fingerprint. If the stored check date is after the cutoff and either in the future or
        /// more than 30 days old, it asks the server. A matching reply refreshes both dates and
        /// resets the counter. A mismatch increments the counter and fails only once it exceeds 30.
        /// Every other case updates the opening date and succeeds.
        /// </summary>
        internal bool Checar_Abertura()
        {
            Base_Dados objeto = new Base_Dados();
            String Descricao_Maquina = objeto.Descricao_Maquina();
            if (String.IsNullOrEmpty(Descricao_Maquina))
            {
                return false;
            }

            // Encrypt is deterministic (ECB mode, fixed key), so the same serial always yields the
            // same text, and this text can match the undecrypted value from Assinatura.
            String Deve_ser = MD5Crypt.Encrypt("12780165000131" + GetHDDSerialNumber());

            if (Deve_ser == objeto.Assinatura())
            {
                DateTime Controle_time = new DateTime(2017, 09, 01);
                DateTime Ultima_Checagem = objeto.Data_UltimaChecagem();

                // A default(DateTime) from an empty table fails the cutoff test here and in the
                // next branch, so it falls through to the plain success path.
                if (Ultima_Checagem > DateTime.Now && Ultima_Checagem > Controle_time)
                {
                    if (Deve_ser == Servico_Liberacao().Trim())
                    {
                        objeto.Atualizar_Ultima_Abertura();
                        objeto.Atualizar_Ultima_Checagem();
                        Atualizar_DLL_Checagem_Diaria();
                        return true;
                    }
                    else
                    {
                        Atualizar_DLL_TentativaChecagem();

                        // After a success has left the marker text, the first failure writes 1, so
                        // the 31st consecutive failure is the first one to return false.
                        if (Recuperar_DLL_TentativaChecagem() > 30)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }

                // This reads the same check date the branch above tested; for example, a check
                // date 45 days old and later than the cutoff lands in this branch.
                DateTime Ultima_Abertura = objeto.Data_UltimaChecagem();
                if (Ultima_Abertura < DateTime.Now.AddDays(-30) && Ultima_Abertura > Controle_time)
                {
                    if (Deve_ser == Servico_Liberacao().Trim())
                    {
                        objeto.Atualizar_Ultima_Abertura();
                        objeto.Atualizar_Ultima_Checagem();
                        Atualizar_DLL_Checagem_Diaria();
                        return true;
                    }
                    else
                    {
                        Atualizar_DLL_TentativaChecagem();

                        if (Recuperar_DLL_TentativaChecagem() > 30)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }

                objeto.Atualizar_Ultima_Abertura();
                return true;
                
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Deletes any stale liberacao.chk in the temp directory and downloads the server file
        /// named after the decrypted machine description into that path. It then reads the whole
        /// text and deletes the file. Download errors are swallowed, so an unreachable server
        /// yields "", which never equals the non-empty fingerprint.
        /// </summary>
        private String Servico_Liberacao()
        {
            String Servidor = "";
            FTP objeto = new FTP();
            Base_Dados objetoBase = new Base_Dados();
            String Arquivo = "liberacao.chk";
            String SalvarEm = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Arquivo);
            if (System.IO.File.Exists(SalvarEm))
            {
                System.IO.File.Delete(SalvarEm);
            }

            try
            {
                objeto.Baixar_Arquivo_Liberacao(objetoBase.Descricao_Maquina(), SalvarEm);
                if (System.IO.File.Exists(SalvarEm))
                {
                    Servidor = System.IO.File.ReadAllText(SalvarEm);
                    System.IO.File.Delete(SalvarEm);
                }
            }
            catch (Exception ex)
            {
                new Exception("Erro na tentativa de acesso ao servidor, causa do erro:" + ex.Message);
            }

            return Servidor;
        }

        /// <summary>
        /// Recreates baixardll.chk holding the marker text and a newline. The FileStream with
        /// FileMode.Create only truncates the file before the StreamWriter writes.
        /// </summary>
        private void Criar_Arquivo_Temp()
        {
            String Arquivo = "baixardll.chk";
            String SalvarEm = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Arquivo);
            if (System.IO.File.Exists(SalvarEm))
            {
                System.IO.File.Delete(SalvarEm);
            }

            FileStream FileStream1 = new FileStream(SalvarEm, FileMode.Create);
            FileStream1.Close();

            StreamWriter StreamWriter1 = new StreamWriter(SalvarEm);
            String Conteudo = "RALTENORSYSTEM";
            StreamWriter1.WriteLine(Conteudo);
            StreamWriter1.Close();
        }

        /// <summary>
        /// Increments the integer stored in baixardll.chk. Text that does not parse, such as the
        /// marker, counts as 0 and becomes 1. A missing file is created with the marker instead,
        /// leaving the count at 0. Negative stored values are left unchanged.
        /// </summary>
        private void Atualizar_DLL_TentativaChecagem()
        {
            int intDLL = 0;
            String Arquivo = "baixardll.chk";
            String SalvarEm = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Arquivo);
            if (System.IO.File.Exists(SalvarEm))
            {
                String conteudoDLL = System.IO.File.ReadAllText(SalvarEm);
                try
                {
                    intDLL = Convert.ToInt32(conteudoDLL.Trim());
                }
                catch
                {
                }

                if (intDLL > -1)
                {
                    intDLL++;
                    System.IO.File.WriteAllText(SalvarEm, intDLL.ToString());
                }
            }
            else
            {
                Criar_Arquivo_Temp();
            }
        }

        /// <summary>
        /// Reads the counter without changing it, using the same parse rule. A missing file is
        /// created and 0 is returned.
        /// </summary>
        private int Recuperar_DLL_TentativaChecagem()
        {
            int intDLL = 0;
            String Arquivo = "baixardll.chk";
            String SalvarEm = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Arquivo);
            if (System.IO.File.Exists(SalvarEm))
            {
                String conteudoDLL = System.IO.File.ReadAllText(SalvarEm);
                try
                {
                    intDLL = Convert.ToInt32(conteudoDLL.Trim());
                }
                catch
                {
                }
            }
            else
            {
                Criar_Arquivo_Temp();
            }

            return intDLL;
        }

        /// <summary>
        /// Resets the counter by overwriting the file with the marker text, which
        /// Recuperar_DLL_TentativaChecagem reads as 0.
        /// </summary>
        private void Atualizar_DLL_Checagem_Diaria()
        {
            String Arquivo = "baixardll.chk";
            String SalvarEm = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Arquivo);
            if (System.IO.File.Exists(SalvarEm))
            {
                System.IO.File.WriteAllText(SalvarEm, "RALTENORSYSTEM");
            }
            else
            {
                Criar_Arquivo_Temp();
            }
        }
    }
}
