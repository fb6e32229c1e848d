// Starts the kits-site stand-in: dotnet run --project stubs/KitsHub -- <data folder> <port>
using KitsHub;

using Servidor servidor = Servidor.Iniciar(args.Length > 0 ? args[0] : "stubs/KitsHub/dados",
    args.Length > 1 ? int.Parse(args[1]) : 5080);
Console.WriteLine($"KitsHub serving {servidor.Endereco}");
await Task.Delay(Timeout.Infinite);
