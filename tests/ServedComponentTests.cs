using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>
    /// What the tests of the components on screen (issue 7) share: the server stand-in, the
    /// host's output after a command, and the orders the server received.
    /// </summary>
    public abstract class ServedComponentTests : IClassFixture<ServerFixture>
    {
        protected readonly ServerFixture Fixture;
        readonly int _logStart;

        protected ServedComponentTests(ServerFixture fixture)
        {
            Fixture = fixture;
            _logStart = fixture.Server.Log.Count;
        }

        /// <summary>Sends the command and waits for a line printed after it that contains the text.</summary>
        protected static void Expect(HostSession host, string command, string text)
        {
            int from = host.LineCount;
            host.Send(command);
            host.WaitFor(text, from);
        }

        /// <summary>"X,Y WIDTHxHEIGHT" of the element, as the host prints it.</summary>
        protected static string Layout(HostSession host, string id)
        {
            int from = host.LineCount;
            host.Send("layout " + id);
            host.WaitFor("layout: " + id + " ", from);
            string output = host.Output;
            int start = output.LastIndexOf("layout: " + id + " ") + ("layout: " + id + " ").Length;
            return (output + "\n").Substring(start, (output + "\n").IndexOf('\n', start) - start);
        }

        /// <summary>Waits for a printed page that matches the regular expression, and gives it.</summary>
        protected static string Page(HostSession host, string pattern)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!Regex.IsMatch(host.LastPage, pattern) && DateTime.Now < end)
                Thread.Sleep(50);
            Assert.True(Regex.IsMatch(host.LastPage, pattern), "no page matches " + pattern + ":\n" + host.LastPage);
            return host.LastPage;
        }

        /// <summary>Waits for the server to log a post whose form data is exactly "l=orders".</summary>
        protected void Posted(string orders)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!PostedOrders().Contains(orders) && DateTime.Now < end)
                Thread.Sleep(50);
            Assert.True(PostedOrders().Contains(orders), "not posted: l=" + orders + "\n" + string.Join("\n", Fixture.Server.Log));
        }

        protected string[] PostedOrders()
        {
            return Fixture.Server.Log.Skip(_logStart).Where(l => l.StartsWith("POST ") && l.Contains("/ua/r l="))
                .Select(l => l.Substring(l.IndexOf("/ua/r l=") + 8, l.IndexOf(" -> ") - l.IndexOf("/ua/r l=") - 8)).ToArray();
        }
    }
}
