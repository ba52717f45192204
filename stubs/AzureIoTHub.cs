// Substituto do SDK do Azure IoT Hub, que o NuGet não serve aqui. O hub é a pasta <host> na pasta temporária:
// <ID>.key é um dispositivo registrado, com a sua chave, e cada arquivo em <ID>/ é uma mensagem que o aguarda.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Common.Exceptions
{
    public class DeviceAlreadyExistsException : Exception
    {
    }
}

namespace Microsoft.Azure.Devices
{
    public record SymmetricKey(string PrimaryKey);

    public record Authentication(SymmetricKey SymmetricKey);

    public record Device(string Id, Authentication Authentication = null);

    public class RegistryManager(string pastaHub)
    {
        public static RegistryManager CreateFromConnectionString(string conexao)
        {
            var host = conexao.Split(';').Select(parte => parte.Split('=', 2)).First(parte => parte[0] == "HostName")[1];
            return new RegistryManager(Directory.CreateDirectory(Path.GetTempPath() + host).FullName);
        }

        public Task<Device> AddDeviceAsync(Device device)
        {
            var arquivo = Path.Combine(pastaHub, device.Id + ".key");
            if (File.Exists(arquivo))
                throw new Common.Exceptions.DeviceAlreadyExistsException();

            File.WriteAllText(arquivo, Guid.NewGuid().ToString("N"));
            return GetDeviceAsync(device.Id);
        }

        public Task<Device> GetDeviceAsync(string id)
        {
            return Task.FromResult(new Device(id, new(new(File.ReadAllText(Path.Combine(pastaHub, id + ".key"))))));
        }
    }
}

namespace Microsoft.Azure.Devices.Client
{
    public enum TransportType
    {
        Mqtt
    }

    public record DeviceAuthenticationWithRegistrySymmetricKey(string Id, string Chave);

    public record Message(string MessageId, byte[] Bytes)
    {
        public byte[] GetBytes()
        {
            return Bytes;
        }
    }

    public class DeviceClient(string fila)
    {
        public static DeviceClient Create(string host, DeviceAuthenticationWithRegistrySymmetricKey autenticacao, TransportType transporte)
        {
            var pastaHub = Path.GetTempPath() + host;
            // The stub checks the key here and throws UnauthorizedAccessException, but the SDK's
            // Create makes no connection, so a wrong key only fails on later calls.
            if (File.ReadAllText(Path.Combine(pastaHub, autenticacao.Id + ".key")) != autenticacao.Chave)
                throw new UnauthorizedAccessException("Chave recusada pelo hub: " + autenticacao.Id);

            return new DeviceClient(Directory.CreateDirectory(Path.Combine(pastaHub, autenticacao.Id)).FullName);
        }

        public async Task<Message> ReceiveAsync()
        {
            var arquivo = Directory.GetFiles(fila).OrderBy(File.GetLastWriteTimeUtc).ThenBy(nome => nome).FirstOrDefault();
            if (arquivo != null)
                return new Message(Path.GetFileName(arquivo), File.ReadAllBytes(arquivo));

            // With an empty queue this gives null after 200 ms.
            await Task.Delay(200);
            return null;
        }

        public Task CompleteAsync(Message mensagem)
        {
            File.Delete(Path.Combine(fila, mensagem.MessageId));
            return Task.CompletedTask;
        }
    }
}
