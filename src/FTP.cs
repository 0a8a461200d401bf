/*
 * Moves files to and from one FTP server, whose address and credentials are stored encrypted and
 * decrypted with MD5Crypt.Decript on every call. EnviarArquivo uploads a local file under its own
 * name over SSL. Baixar_Arquivo_Liberacao downloads Liberacao/<name>.chk to a local path, which
 * Controller.Servico_Liberacao then reads.
 */
using System;
using System.Net;
using System.IO;

namespace Framework
{
    class FTP
    {
        /// <summary>
        /// Loads the whole file into memory and sends it in one request. Convert.ToInt32 throws
        /// OverflowException for files longer than int.MaxValue bytes.
        /// </summary>
        internal void EnviarArquivo(string caminhoArquivo)
        {
            String Endereco = MD5Crypt.Decript("<ENCRYPTED_FTP_ADDRESS>");
            String Login = MD5Crypt.Decript("<ENCRYPTED_FTP_LOGIN>");
            String Senha = MD5Crypt.Decript("<ENCRYPTED_FTP_PASSWORD>");

            FtpWebRequest requisicaoFTP = (FtpWebRequest)WebRequest.Create(Endereco + "/" + System.IO.Path.GetFileName(caminhoArquivo));
            requisicaoFTP.Method = WebRequestMethods.Ftp.UploadFile;
            requisicaoFTP.Credentials = new NetworkCredential(Login, Senha);
            requisicaoFTP.EnableSsl = true;
            requisicaoFTP.UseBinary = true;
            requisicaoFTP.KeepAlive = false;
            FileInfo arquivoInfo = new FileInfo(caminhoArquivo);

            byte[] buffer = new byte[arquivoInfo.Length];

            using (FileStream arquivoStream = arquivoInfo.OpenRead())
            {
                arquivoStream.Read(buffer, 0, Convert.ToInt32(arquivoInfo.Length));
            }

            using (Stream stream = requisicaoFTP.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }
        }

        internal void Baixar_Arquivo_Liberacao(String Arquivo,String SalvarEm)
        {
            String Endereco = MD5Crypt.Decript("<ENCRYPTED_FTP_ADDRESS>");
            String Login = MD5Crypt.Decript("<ENCRYPTED_FTP_LOGIN>");
            String Senha = MD5Crypt.Decript("<ENCRYPTED_FTP_PASSWORD>");

            // For example, a name "abc" requests Endereco + "/Liberacao/abc.chk".
            Arquivo = "Liberacao/" + Arquivo + ".chk";
            
            FtpWebRequest requisicaoFTP = (FtpWebRequest)WebRequest.Create(Endereco + "/" + Arquivo);
            requisicaoFTP.Method = WebRequestMethods.Ftp.DownloadFile;
            requisicaoFTP.Credentials = new NetworkCredential(Login, Senha);
            requisicaoFTP.UsePassive = true;
            requisicaoFTP.UseBinary = true;
            requisicaoFTP.KeepAlive = true;

            // GetResponse throws WebException when the file is missing or the login fails. Because
            // the local FileStream is opened only afterwards, no local file is created in that
            // case.
            FtpWebResponse respostaFTP = (FtpWebResponse)requisicaoFTP.GetResponse();
            Stream responseStream = respostaFTP.GetResponseStream();

            byte[] buffer = new byte[2048];
            FileStream downloadArquivo = new FileStream(SalvarEm, FileMode.Create);

            // Copies in 2048-byte chunks until Read returns 0.
            int numeroBytes = responseStream.Read(buffer, 0, buffer.Length);
            while (numeroBytes > 0)
            {
                downloadArquivo.Write(buffer, 0, numeroBytes);
                numeroBytes = responseStream.Read(buffer, 0, buffer.Length);
            }

            downloadArquivo.Close();
            responseStream.Close();
            respostaFTP.Close();
        }
    }
}
