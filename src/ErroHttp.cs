using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;

namespace BriveVo
{
    // Erro de comunicacao com a API. MensagemDoServidor indica se e texto amigavel do backend.
    internal sealed class ErroHttp : InvalidOperationException
    {
        public readonly int Status;
        public readonly bool MensagemDoServidor;
        public Dictionary<string, object> Corpo;
        public string Mensagem;
        public bool NaoJson;
        /// <summary>
        /// msg becomes the exception Message; Corpo, Mensagem and NaoJson stay null or false until
        /// assigned afterward.
        /// </summary>
        public ErroHttp(int status, string msg, bool doServidor) : base(msg) { Status = status; MensagemDoServidor = doServidor; }
    }
}
