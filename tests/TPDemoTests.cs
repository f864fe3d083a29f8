using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace ThreadPoolDemo.Tests
{
	public class TPDemoTests
	{
		// Runs the program as its users start it and checks that Main waits for all three reports,
		// also when a one-thread pool runs the jobs one after another.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public async Task MainExitsAfterAllThreeWorkItemsReport(bool onePoolThread)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "TPDemo.dll"));
			if(onePoolThread)
			{
				start.Environment["DOTNET_PROCESSOR_COUNT"] = "1";
				start.Environment["DOTNET_ThreadPool_ForceMaxWorkerThreads"] = "1";
			}
			using(Process process = Process.Start(start))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				if(!process.WaitForExit(30000))
				{
					process.Kill(true);
					Assert.Fail("TPDemo did not exit by itself within 30 s");
				}
				Assert.Equal(0, process.ExitCode);
				string text = await output;

				int[] steps = Regex.Matches(text, @"calling back with message: finished after (\d+) iterations")
					.Select(m => int.Parse(m.Groups[1].Value)).ToArray();
				Assert.Equal(3, steps.Length);
				Assert.All(steps, n => Assert.InRange(n, 1, 9));
				Assert.Equal(steps.Sum(), Regex.Matches(text, @"Thread #\d+ working").Count);
			}
		}
	}
}
