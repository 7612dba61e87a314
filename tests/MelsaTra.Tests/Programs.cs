using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelsaTra.Tests
{
	/// <summary>A program of the build (the device host or the fleet service) run as a user runs it, its output kept.</summary>
	public sealed class Program : IDisposable
	{
		readonly Process process;
		readonly StringBuilder output = new StringBuilder();
		int mark;

		public Program(string dll, string arguments, Dictionary<string, string> environment)
		{
			var start = new ProcessStartInfo("dotnet", $"{Path.Combine(AppContext.BaseDirectory, dll)} {arguments}")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			foreach (var variable in environment)
				start.Environment[variable.Key] = variable.Value;
			process = Process.Start(start);
			DataReceivedEventHandler keep = (sender, e) => { lock (output) { output.AppendLine(e.Data); Monitor.PulseAll(output); } };
			process.OutputDataReceived += keep;
			process.ErrorDataReceived += keep;
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		/// <summary>Types a command and waits until the output that follows it shows the text.</summary>
		public string Do(string command, string expected)
		{
			Mark();
			Send(command);
			return Expect(expected);
		}

		/// <summary>Output from here on is what Expect and Recent look at.</summary>
		public void Mark()
		{
			lock (output)
				mark = output.Length;
		}

		public void Send(string command) => process.StandardInput.WriteLine(command);

		/// <summary>Waits, at most 20 seconds, until the output since the mark holds the text.</summary>
		public string Expect(string expected)
		{
			var until = DateTime.UtcNow.AddSeconds(20);
			lock (output)
			{
				while (!output.ToString(mark, output.Length - mark).Contains(expected))
					if (!Monitor.Wait(output, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
						Assert.Fail($"\"{expected}\" did not appear; output:\n{output}");
				return output.ToString(mark, output.Length - mark);
			}
		}

		public string Recent
		{
			get { lock (output) return output.ToString(mark, output.Length - mark); }
		}

		public void Quit()
		{
			Send("quit");
			Assert.True(process.WaitForExit(20000));
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
		}
	}

	/// <summary>The stand-in fleet service on a free localhost port, with its own copy of the data.</summary>
	public sealed class FleetServer : IDisposable
	{
		public readonly string Url;
		public readonly string DataFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "fleet.json");
		public readonly Program Server;

		public FleetServer()
		{
			File.Copy(Path.Combine(AppContext.BaseDirectory, "fleet.json"), DataFile);
			var port = FreePort();
			Url = $"https://localhost:{port}/Service1.svc";
			Server = new Program("FleetService.dll", $"--urls https://localhost:{port} --data {DataFile}", new Dictionary<string, string>());
			Server.Expect("Now listening on");
		}

		/// <summary>A localhost port that nothing listens on.</summary>
		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose() => Server.Dispose();
	}
}
