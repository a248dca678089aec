// Stand-in for SQL Server: dotnet run --project stubs/SqlServer -- PORT DATABASE.db [SCHEMA.sql ...]
using System;
using System.Linq;
using System.Threading;

var servidor = new SqlServer.TdsServer(args[1], args.Skip(2).ToArray());
Console.WriteLine("SQL Server stand-in on 127.0.0.1," + servidor.Start(int.Parse(args[0])) + ", database " + args[1]);
Thread.Sleep(Timeout.Infinite);
