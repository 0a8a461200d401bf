using System;
using Framework;

namespace Exemplo
{
    class Program
    {
        /// <summary>
        /// Pergunta à biblioteca se o sistema está liberado para uso no estado (UF) dado.
        /// </summary>
        static void Main(String[] args)
        {
            PelraRia objeto = new PelraRia();
            bool ok = objeto.Status_Servico(args[0]);
            Console.WriteLine("Status_Servico(" + args[0] + "): " + ok);
        }
    }
}
