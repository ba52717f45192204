/*
 * Builds a receiver from three command-line arguments, prints each message's due date or raw text,
 * then starts receiving.
 */
using ObvaVan.Reciever;
using System;

var reciever = new IOTReciever(args[0], args[1], args[2]);
reciever.OnRegistroMsgRecebida += mensagem => Console.WriteLine("Mensagem recebida. Vencimento: " + mensagem.DtVencimento);
reciever.OnRegistroMsgNaoSerializadaRecebida += texto => Console.WriteLine("Texto recebido: " + texto);
reciever.Registro_Inicializar();
