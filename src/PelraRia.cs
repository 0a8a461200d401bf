/*
 * Public entry class whose methods all return a constant true, except Status_Servico, which
 * returns the result of Controller.Checar_Abertura.
 */
using System;

namespace Framework
{
    public class PelraRia
    {
        public bool Download_XML(String Chave)
        {
            bool ok = true;
            return ok;
        }

        public bool Manifestar_NFe(String XML_Manifesto)
        {
            bool ok = true;
            return ok;
        }

        /// <summary>
        /// Função que checa se o sistema está liberado para uso no momento.
        /// </summary>
        public bool Status_Servico(String estado)
        {
            // Each call builds a new Controller, so the result reflects the database and temp file
            // at that moment and may involve an FTP download.
            Controller objeto = new Controller();
            bool ok = objeto.Checar_Abertura();
            return ok;
        }

        public bool Emitir_NFe(String XML)
        {
            bool ok = true;
            return ok;
        }

        public bool Cancelar_NFe(String XML_Cancelamento)
        {
            bool ok = true;
            return ok;
        }
    }
}
