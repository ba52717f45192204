/*
 * Runs the receiver against the folder-backed hub stub. The theory fills a device queue with four
 * message files and runs the receiver on a background thread. It then checks which messages reach
 * each event and that the queue empties, for an unregistered and a pre-registered device. The fact
 * checks that a connection string without HostName becomes a wrapped connection error.
 */
using ObvaVan.Models;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ObvaVan.Reciever.Testes
{
    public class IOTRecieverTestes
    {
        [Theory]
        [InlineData("hub-novo", false)]
        [InlineData("hub-registrado", true)]
        public void Registro_Inicializar_EntregaMensagensEEsvaziaAFila(string host, bool registrado)
        {
            // Wiping the hub drops files from earlier runs, so "hub-novo" starts with no key and
            // the receiver must register the device itself.
            var hub = Path.GetTempPath() + host;
            if (Directory.Exists(hub))
                Directory.Delete(hub, true);

            var fila = Directory.CreateDirectory(Path.Combine(hub, "VAN01")).FullName;
            if (registrado)
                File.WriteAllText(hub + "/VAN01.key", "chave");

            // Files are written in order 0 to 3. The stub picks the oldest write time first, then
            // the name, so the assertions below can rely on that order.
            var mensagens = new[] { "{\"DtVencimento\":\"2999-01-01\"}", "{\"DtVencimento\":\"2000-01-01\"}", "{}", "texto" };
            for (var i = 0; i < mensagens.Length; i++)
                File.WriteAllText(fila + "/" + i, mensagens[i]);

            var recebidas = new ConcurrentQueue<IOTMensagem>();
            var textos = new ConcurrentQueue<string>();
            var reciever = new IOTReciever("van01", host, "HostName=" + host + ";SharedAccessKey=x");
            reciever.OnRegistroMsgRecebida += recebidas.Enqueue;
            reciever.OnRegistroMsgNaoSerializadaRecebida += textos.Enqueue;
            new Thread(reciever.Registro_Inicializar) { IsBackground = true }.Start();

            Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(fila).Length == 0, 10000));
            // Only the 2999 date and the empty object, whose date is null, are expected; the
            // 2000-01-01 message must reach neither event.
            Assert.Equal(new DateTime?[] { new DateTime(2999, 1, 1), null }, recebidas.Select(mensagem => mensagem.DtVencimento));
            Assert.Equal(new[] { "texto" }, textos);
        }

        [Fact]
        public void Registro_Inicializar_SemHostNameFalha()
        {
            // The stub's First finds no HostName part and throws, and the test expects that to
            // arrive wrapped in an AggregateException.
            var erro = Assert.Throws<AggregateException>(new IOTReciever("van01", "hub.local", "SharedAccessKey=x").Registro_Inicializar);
            Assert.StartsWith("Erro ao Conectar ao Hub de Notificações", erro.InnerException.Message);
        }
    }
}
