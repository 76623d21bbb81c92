/*
 * NUnit tests of the VVPN remoting lookup, the SOAP client headers, the yEnc encoder, CRC32,
 * RandomNumber and Accessor. A fixture setup serves a manager and a factory on loopback TCP
 * remoting, and the remoting and ClientInterfaces tests reach them through RemotingHelper. Tests
 * that need a different registration run in their own AppDomain. The SOAP test runs a listener
 * thread that echoes Ping and records each request's headers, so every client setting can be
 * checked on the wire. The remaining tests feed fixed inputs and compare exact outputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using NUnit.Framework;
using GarreLix.Message;
using GarreLix.Message.Encoders;
using GarreLix.Security.Channels;
using GarreLix.Security.DataAccessControl;
using GarreLix.VVPNServices;
using GarreLix.VVPNServices.WebService;

namespace GarreLix.Tests
{
	/// <summary>
	/// The least IVVPNClient that ClientInterfaces reads: ID and Culture.
	/// </summary>
	class ClientProxy : RealProxy
	{
		/// <summary>
		/// Proxies IVVPNClient, so GetTransparentProxy can be cast to that interface.
		/// </summary>
		public ClientProxy() : base(typeof(IVVPNClient)) {}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			// Property getters reach Invoke as get_ methods. Only ID and Culture are answered, and
			// any other call returns null.
			object ret = call.MethodName == "get_ID" ? "u1" : call.MethodName == "get_Culture" ? (object)new CultureInfo("de-DE") : null;
			return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
		}
	}

	/// <summary>
	/// A caller's SOAP proxy with one method.
	/// </summary>
	[WebServiceBinding(Name = "Echo", Namespace = "http://tempuri.org/")]
	public class EchoClient : VVPNSoapClient
	{
		public EchoClient(string url) : base(url) {}

		/// <summary>
		/// Document/literal wrapped. The reply is read from PingResponse/PingResult, the elements
		/// the test server writes.
		/// </summary>
		[SoapDocumentMethod("http://tempuri.org/Ping", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string Ping(string text)
		{
			// Element 0 of the array Invoke returns is taken as the Ping result.
			return (string)Invoke("Ping", new object[] { text })[0];
		}
	}

	[TestFixture]
	public class ChannelTests
	{
		/// <summary>
		/// Binding to port 0 lets the system pick a free loopback port. The port is then released
		/// for the real listener to use.
		/// </summary>
		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// Sets every flag IsHttpTunnel checks, with a serving P2P connection. The http argument
		/// chooses service index 1 or 2.
		/// </summary>
		static TunnelInfo Tunnel(int id, bool http)
		{
			TunnelInfo t = new TunnelInfo();
			t.ID = id;
			t.bIntServRun = t.MasterMode = t.bInPipeRun = t.bOutPipeRun = true;
			t.CurrentAppIndex = http ? 1 : 2;
			t.EntryType = TunnelEntryTypes.P2P;
			t.ConnStatus = IPeerConnStatus.SERVING;
			return t;
		}

		/// <summary>
		/// These fields are static so that Serve's guard holds across fixture instances.
		/// Registering a second default TcpChannel in the same domain would throw.
		/// </summary>
		static string managerUrl;
		static VVPNService.VVPNService factory;

		// The VVPN service as its host serves it: a manager and a factory on loopback TCP remoting,
		// with the factory registered as a well-known client type, as a remoting configuration does.
		[TestFixtureSetUp]
		public void Serve()
		{
			// A second run would register another channel and marshal the same URIs again.
			if (factory != null) return;
			int port = FreePort();
			Hashtable props = new Hashtable();
			props["port"] = port;
			props["bindTo"] = "127.0.0.1";
			// Full, as a host that takes IVVPNClient callbacks needs; it also lets the test runner's call
			// context through.
			BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
			provider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
			ChannelServices.RegisterChannel(new TcpChannel(props, null, provider), false);
			VVPNService.VVPNService manager = new VVPNService.VVPNService("");
			// Tunnels 7 and 8 go under the HTTP kind and 20 under kind 2. Tunnel 8 differs from 7
			// only by its service index.
			manager.AddTunnel(TunnelKind.HTTPTUNNEL, Tunnel(7, true));
			manager.AddTunnel(TunnelKind.HTTPTUNNEL, Tunnel(8, false));
			manager.AddTunnel(2, Tunnel(20, true));
			// Published under the URI "Manager" on the channel, which is what managerUrl points
			// to.
			RemotingServices.Marshal(manager, "Manager");
			managerUrl = "tcp://127.0.0.1:" + port + "/Manager";
			factory = new VVPNService.VVPNService(managerUrl);
			// Tunnel 9 belongs to the factory itself. It appears only when VvpnUrl is "inprocess".
			factory.AddTunnel(TunnelKind.HTTPTUNNEL, Tunnel(9, true));
			RemotingServices.Marshal(factory, "Factory");
			// FindObjectUrl finds the factory through this registration. IVVPNManager is left
			// unregistered in this domain.
			RemotingConfiguration.RegisterWellKnownClientType(typeof(IVVPNFactory), "tcp://127.0.0.1:" + port + "/Factory");
		}

		/// <summary>
		/// Joins the IDs in list order, e.g. "7,8", so an assert checks both the members and their
		/// order.
		/// </summary>
		static string Ids(TunnelInfo[] list)
		{
			List<string> ids = new List<string>();
			foreach (TunnelInfo t in list) ids.Add(t.ID.ToString());
			return string.Join(",", ids.ToArray());
		}

		[Test]
		public void RemotingHelperGetsTheApiThroughTheRegisteredFactory()
		{
			StringAssert.EndsWith("/Factory", RemotingHelper.FindObjectUrl(typeof(IVVPNFactory)));
			// Only the factory is registered in this domain, so the manager lookup returns null.
			Assert.IsNull(RemotingHelper.FindObjectUrl(typeof(IVVPNManager)));

			// GetVvpnApi goes through the factory. With the manager's URL it lists 7 and 8 from
			// the manager, and with "inprocess" it lists 9 from the factory. The URL is restored
			// afterwards because factory is shared with the later tests.
			factory.VvpnUrl = managerUrl;
			Assert.AreEqual("7,8", Ids(RemotingHelper.GetVvpnApi().ListVVPNLinks(false, -1, TunnelKind.HTTPTUNNEL)));
			factory.VvpnUrl = "inprocess";
			Assert.AreEqual("9", Ids(RemotingHelper.GetVvpnApi().ListVVPNLinks(false, -1, TunnelKind.HTTPTUNNEL)));
			factory.VvpnUrl = managerUrl;

			string user = RemotingHelper.GetWindowsUserName();
			// The name may come back as the environment user or as something ending in "/Unknown",
			// so either is accepted.
			Assert.IsTrue(user == Environment.UserName || user.EndsWith("/Unknown"), user);
		}

		/// <summary>
		/// Runs inside a fresh domain and is static, so the callback carries no instance into it.
		/// The tunnel IDs are returned as a string through domain data.
		/// </summary>
		static void ManagerOnly()
		{
			// The new domain has no channels, so it needs a client channel to call out over TCP.
			ChannelServices.RegisterChannel(new TcpClientChannel(), false);
			RemotingConfiguration.RegisterWellKnownClientType(typeof(IVVPNManager), (string)AppDomain.CurrentDomain.GetData("url"));
			AppDomain.CurrentDomain.SetData("links", Ids(RemotingHelper.GetVvpnApi().ListVVPNLinks(true, -1, 2)));
		}

		static void NothingRegistered()
		{
			// With nothing registered, GetVvpnApi gives null. The bool crosses back by value.
			AppDomain.CurrentDomain.SetData("none", RemotingHelper.GetVvpnApi() == null);
		}

		[Test]
		public void RemotingHelperFallsBackToARegisteredManager()
		{
			// Registrations last for the life of a domain, so each configuration gets its own.
			AppDomain domain = AppDomain.CreateDomain("manager-only", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				domain.SetData("url", managerUrl);
				domain.DoCallBack(ManagerOnly);
				// 20 is the only tunnel under kind 2.
				Assert.AreEqual("20", domain.GetData("links"));
			}
			finally
			{
				// Unloading drops the domain's channel and registrations even when the assert
				// fails.
				AppDomain.Unload(domain);
			}
			AppDomain empty = AppDomain.CreateDomain("none", null, AppDomain.CurrentDomain.SetupInformation);
			empty.DoCallBack(NothingRegistered);
			Assert.AreEqual(true, empty.GetData("none"));
			AppDomain.Unload(empty);
		}

		[Test]
		public void ClientInterfacesKeepsTheUserAndFindsItsHttpTunnels()
		{
			ClientInterfaces ci = new ClientInterfaces();
			// UserID comes from get_ID, and CultureCode from the name of the culture that
			// get_Culture returns.
			ci.User = (IVVPNClient)new ClientProxy().GetTransparentProxy();
			Assert.AreEqual("u1", ci.UserID);
			Assert.AreEqual("de-DE", ci.CultureCode);
			ci.Api = RemotingHelper.GetVvpnApi();
			// Before ListTunnelInfo runs, the indexer finds nothing.
			Assert.IsNull(ci[7]);
			ci.ListTunnelInfo();
			// The list holds both tunnels under the HTTP kind. The indexer returns only 7, because
			// 8 has service index 2 and 20 sits under kind 2.
			Assert.AreEqual("7,8", Ids(ci.TunnelInfoList));
			Assert.AreEqual(7, ci[7].ID);
			Assert.IsNull(ci[8]);
			Assert.IsNull(ci[20]);
		}

		[Test]
		public void IsHttpTunnelNeedsEveryPartAndRunsOnlyWhenServing()
		{
			bool running;
			Assert.IsTrue(ClientInterfaces.IsHttpTunnel(Tunnel(1, true), out running));
			Assert.IsTrue(running);
			TunnelInfo t = Tunnel(1, true);
			// OPEN instead of SERVING keeps it an HTTP tunnel but not a running one.
			t.ConnStatus = IPeerConnStatus.OPEN;
			Assert.IsTrue(ClientInterfaces.IsHttpTunnel(t, out running));
			Assert.IsFalse(running);
			t = Tunnel(1, true);
			t.bInPipeRun = false;
			// A stopped in-pipe stops it running. The return value isn't checked here.
			ClientInterfaces.IsHttpTunnel(t, out running);
			Assert.IsFalse(running);
			t = Tunnel(1, true);
			// Master mode, the internal service and P2P entry are each needed for it to count as
			// an HTTP tunnel at all.
			t.MasterMode = false;
			Assert.IsFalse(ClientInterfaces.IsHttpTunnel(t, out running));
			t = Tunnel(1, true);
			t.bIntServRun = false;
			Assert.IsFalse(ClientInterfaces.IsHttpTunnel(t, out running));
			t = Tunnel(1, true);
			t.EntryType = TunnelEntryTypes.SERVER;
			Assert.IsFalse(ClientInterfaces.IsHttpTunnel(t, out running));
		}

		[Test]
		public void SoapCallsCarryTheHeadersOfTheSettings()
		{
			int port = FreePort();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			List<NameValueCollection> seen = new List<NameValueCollection>();
			// The server thread answers each request with the request's text plus '!'. It records
			// the headers before replying, so seen holds them by the time the client call returns.
			Thread server = new Thread((ThreadStart)delegate {
				try
				{
					while (true)
					{
						HttpListenerContext ctx = listener.GetContext();
						XmlDocument req = new XmlDocument();
						req.Load(ctx.Request.InputStream);
						// Locked because seen is also read on the test thread.
						lock (seen) seen.Add(ctx.Request.Headers);
						byte[] body = Encoding.UTF8.GetBytes("<?xml version='1.0' encoding='utf-8'?><soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body>"
							+ "<PingResponse xmlns='http://tempuri.org/'><PingResult>" + req.InnerText + "!</PingResult></PingResponse></soap:Body></soap:Envelope>");
						ctx.Response.ContentType = "text/xml; charset=utf-8";
						ctx.Response.OutputStream.Write(body, 0, body.Length);
						ctx.Response.Close();
					}
				}
				catch (Exception) {}
			});
			// Background, so the thread cannot keep the test process alive.
			server.IsBackground = true;
			server.Start();
			try
			{
				EchoClient client = new EchoClient("http://127.0.0.1:" + port + "/echo");
				Assert.AreEqual("a!", client.Ping("a"));
				// With no settings made, the client sends the server agent string and none of the
				// three custom headers.
				NameValueCollection h = seen[0];
				Assert.IsNull(h["Recurs-Option"]);
				Assert.AreEqual("VVPN Server Agent/1.0", h["User-Agent"]);
				Assert.IsNull(h["Node-Control"]);
				Assert.IsNull(h["Global-Trace"]);

				// Each relay mode maps to one Recurs-Option value, and each of them switches the
				// agent string to the client one.
				RelayMode[] modes = { RelayMode.HandleWait, RelayMode.ForwardOld, RelayMode.ForwardNew, RelayMode.AutoForward };
				string[] options = { "this-wait", "relay-old", "relay-new", "auto-relay" };
				for (int i = 0; i < modes.Length; i++)
				{
					client.SetRelayMode(modes[i], true);
					client.Ping("b");
					Assert.AreEqual(options[i], seen[seen.Count - 1]["Recurs-Option"]);
					Assert.AreEqual("VVPN Client Agent/1.0", seen[seen.Count - 1]["User-Agent"]);
				}

				// Localized sends no Recurs-Option and an agent string without VVPN. Control on
				// adds Node-Control "True", and trace on adds the trace URL.
				client.SetRelayMode(RelayMode.Localized, true);
				client.SetControlOn(true);
				client.SetGlobalTrace(true, "http://127.0.0.1/trace");
				client.Ping("c");
				h = seen[seen.Count - 1];
				Assert.IsNull(h["Recurs-Option"]);
				StringAssert.DoesNotContain("VVPN", h["User-Agent"]);
				Assert.AreEqual("True", h["Node-Control"]);
				Assert.AreEqual("http://127.0.0.1/trace", h["Global-Trace"]);

				// Turning both off removes their headers again.
				client.SetControlOn(false);
				client.SetGlobalTrace(false, "http://127.0.0.1/trace");
				client.Ping("d");
				h = seen[seen.Count - 1];
				Assert.IsNull(h["Node-Control"]);
				Assert.IsNull(h["Global-Trace"]);
			}
			finally
			{
				// Closing the listener makes GetContext throw, which the empty catch absorbs to
				// end the server thread.
				listener.Close();
			}
		}

		[Test]
		public void YEncThroughACryptoStreamEscapesAndKeepsTheCrc()
		{
			// After the +42 shift these bytes become NUL, '=', CR, LF and 26, while 250 becomes
			// '$'.
			byte[] source = { 0, 1, 214, 19, 227, 224, 240, 250 };
			YEncEncoder encoder = new YEncEncoder();
			MemoryStream output = new MemoryStream();
			// The encoder is an ICryptoTransform: CryptoStream feeds it blocks, and
			// FlushFinalBlock ends the output.
			CryptoStream stream = new CryptoStream(output, encoder, CryptoStreamMode.Write);
			stream.Write(source, 0, source.Length);
			stream.FlushFinalBlock();
			// 0 and 1 shift by 42; NUL, '=', CR, LF and the extra 26 are escaped with '=' and shift by 64 more.
			Assert.AreEqual(new byte[] { 42, 43, 61, 64, 61, 125, 61, 77, 61, 74, 61, 90, 36 }, output.ToArray());
			// The CRC covers the source bytes, not the encoded output.
			Assert.AreEqual(new CRC32().ComputeHash(source), encoder.CRCHash);

			// Written a byte at a time, an escaped byte may end a line.
			encoder = new YEncEncoder(4, new byte[] { 26 }, false);
			output = new MemoryStream();
			stream = new CryptoStream(output, encoder, CryptoStreamMode.Write);
			foreach (byte b in source) stream.WriteByte(b);
			stream.FlushFinalBlock();
			// "*+=@" fills four characters and is followed by a break, and "=}=M" and "=J=Z" are
			// four each. A '=' pair is never split, and the final '$' gets no break.
			Assert.AreEqual("*+=@\r\n=}=M\r\n=J=Z\r\n$", Encoding.ASCII.GetString(output.ToArray()));
			Assert.AreEqual(new CRC32().ComputeHash(source), encoder.CRCHash);
			// The standard CRC-32 check value for the ASCII string "123456789", in big-endian
			// order.
			Assert.AreEqual(new byte[] { 0xcb, 0xf4, 0x39, 0x26 }, new CRC32().ComputeHash(Encoding.ASCII.GetBytes("123456789")));
		}

		[Test]
		public void YEncBreaksLinesAcrossBlocksAndCountsWhatItWrites()
		{
			YEncEncoder encoder = new YEncEncoder(4, new byte[0], true);
			byte[] source = { 0, 0, 0, 0, 0, 214 };
			byte[] dest = new byte[32];
			// Three zeros give three '*' (0+42). The line isn't full yet, so nothing else is
			// written.
			Assert.AreEqual(3, encoder.GetBytes(source, 0, 3, dest, 0, false));
			// One '*' completes the line, followed by CRLF, then '*', then "=@" for 214, and the
			// final block ends the line: 1+2+1+2+2 = 8.
			Assert.AreEqual(8, encoder.GetByteCount(source, 3, 3, true));
			// Asking for the count first does not change what GetBytes then writes, and the
			// partial line from the first call carries over.
			Assert.AreEqual(8, encoder.GetBytes(source, 3, 3, dest, 3, true));
			Assert.AreEqual("****\r\n*=@\r\n", Encoding.ASCII.GetString(dest, 0, 11));
			// The CRC spans both calls.
			Assert.AreEqual(new CRC32().ComputeHash(source), encoder.CRCHash);
		}

		[Test]
		public void RandomNumberStaysInItsRange()
		{
			for (int i = 0; i < 20; i++)
			{
				// The upper bound is excluded, so Generate(3, 4) can only give 3.
				int n = RandomNumber.Generate(5, 10);
				Assert.IsTrue(n >= 5 && n < 10, n.ToString());
			}
			Assert.AreEqual(3, RandomNumber.Generate(3, 4));
		}

		/// <summary>
		/// Name "a" appears twice, and the later token wins. The server path's trailing backslash
		/// gives way to '/' before each token.
		/// </summary>
		const string License = @"<license><localization>
  <sactserver ip='127.0.0.1' port='9000' path='C:\sact\' channelexpires='30' channelpersists='true' />
  <accessTokens><item name='a' atoken='/t1' /><item name='b' atoken='t2' /><item name='a' atoken='t3' /></accessTokens>
</localization></license>";

		[Test]
		public void AccessorReadsTheSactServerAndTokens()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(License);
			Accessor acc = new Accessor(doc);
			Assert.AreEqual("127.0.0.1", acc.SactIP);
			Assert.AreEqual(9000, acc.SactPort);
			Assert.AreEqual(30, acc.SactChannelExpires);
			Assert.IsTrue(acc.SactChannelPersists);
			Assert.AreEqual(2, acc.hTokens.Count);
			Assert.AreEqual(@"C:\sact/t3", acc.hTokens["a"]);
			Assert.AreEqual(@"C:\sact/t2", acc.hTokens["b"]);

			XmlDocument config = new XmlDocument();
			config.LoadXml("<config><servers><sact ip='127.0.0.2' port='9001' channelexpires='5' channelpersists='false' /></servers></config>");
			// The config form names the element to read, which here sits under servers. No tokens
			// are read, so hTokens stays null.
			acc = new Accessor(config, "sact");
			Assert.AreEqual("127.0.0.2", acc.SactIP);
			Assert.AreEqual(9001, acc.SactPort);
			Assert.AreEqual(5, acc.SactChannelExpires);
			Assert.IsFalse(acc.SactChannelPersists);
			Assert.IsNull(acc.hTokens);

			config.LoadXml("<config><sact ip='127.0.0.2' port='x' /></config>");
			// A non-numeric port fails in parsing, while a missing ip fails with a null reference
			// rather than a format error.
			Assert.Throws<FormatException>(delegate { new Accessor(config, "sact"); });
			config.LoadXml("<config><sact port='1' /></config>");
			Assert.Throws<NullReferenceException>(delegate { new Accessor(config, "sact"); });
		}
	}
}
