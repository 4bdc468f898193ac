/*
 * Checks the core helpers on their own, with no city or scene loaded: the frame-driven clock and
 * its one-time correction to the server's time, the text round trip of dates and spans, the money
 * and percent texts, and the save cipher. xUnit builds a new instance for each test, so
 * NewProcess.Start runs before every test. EngineLoop.Run and EngineLoop.Reset drive the frames
 * directly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using BigNumber;
using Newtonsoft.Json;
using Security;
using UnityEngine;
using Xunit;

public class CoreTests
{
	public CoreTests() => NewProcess.Start();

	[Fact]
	public void ClockRunsWithFramesAndTakesTheServersTimeOncePerSession()
	{
		EngineLoop.Reset();
		var start = CoreExtensions.Now;
		CoreExtensions.SaveSessionBeginTime();
		// 120 frames move the clock by 120 s (±0.5), so one frame counts as one second here.
		EngineLoop.Run(120);
		Assert.InRange((CoreExtensions.Now - start).TotalSeconds, 119.5, 120.5);
		// While paused, 600 frames pass. The session total then reads 2, which is the 120 running
		// seconds over 60, so paused time is not counted.
		CoreExtensions.Pause(true);
		EngineLoop.Run(600);
		CoreExtensions.Pause(false);
		Assert.InRange(CoreExtensions.TotalSessionsDuration, 1.99f, 2.01f);
		EngineLoop.Reset();
		// Now has still moved by at least 720 − 0.5 s, so the paused frames advanced the clock
		// even though the session skipped them.
		Assert.True(CoreExtensions.Now >= start.AddSeconds(719.5));

		var corrected = 0;
		CoreExtensions.TimeIsCorrected += () => corrected++;
		var server = DateTime.Now.AddHours(2);
		// Two server times an hour apart: only the first corrects the clock, which gives one
		// event, and Now then matches that first time within 0.1 s.
		CoreExtensions.SetRemoteTime(server);
		CoreExtensions.SetRemoteTime(server.AddHours(1));
		Assert.True(CoreExtensions.IsTimeSync);
		Assert.Equal(1, corrected);
		Assert.InRange((CoreExtensions.Now - server).TotalSeconds, -0.1, 0.1);
		// A pause and resume drop the sync, so a new session takes the server's time again.
		CoreExtensions.Pause(true);
		CoreExtensions.Pause(false);
		Assert.False(CoreExtensions.IsTimeSync);
		// The event is static; clearing it keeps this handler out of later tests.
		CoreExtensions.TimeIsCorrected = null;
	}

	[Fact]
	public void DatesAndSpansRoundTripExactlyAsText()
	{
		// Ticks below a second, so the text has to carry the full tick count to give back an equal
		// value.
		var date = new DateTime(2021, 3, 28, 2, 30, 15, DateTimeKind.Local).AddTicks(1234567);
		var text = date.Serialize();
		Assert.Equal(date, text.Deserialize());
		Assert.Equal(text, text.Deserialize().Serialize());
		Assert.Equal(new DateTime(), new DateTime().Serialize().Deserialize());
		// Wrapped in quotes, the text reads as one JSON string token.
		var reader = new JsonTextReader(new StringReader("\"" + text + "\""));
		reader.Read();
		Assert.Equal(JsonToken.String, reader.TokenType);

		var span = TimeSpan.FromHours(26.5) + TimeSpan.FromTicks(7);
		Assert.Equal(span, CoreExtensions.DeserializeTimespan(span.Serialize()));
		// 26.5 hours shows as 26:30:00, with hours not wrapped at 24, and a negative span shows as
		// zero.
		Assert.Equal("26:30:00", TimeSpan.FromHours(26.5).ToProgressTime());
		Assert.Equal("00:00:00", TimeSpan.FromSeconds(-5).ToProgressTime());
		Assert.Equal("05:07", new TimeSpan(0, 5, 7).ToShortProgressTime());
		Assert.Equal("1h 30m", 5400.SecondsToShortTime());
		Assert.Equal("45s", 45.SecondsToShortTime());
	}

	[Fact]
	public void MoneyTextHasTwoDecimalsAndASuffix()
	{
		// Invariant culture fixes the decimal point that the expected texts use.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// Below 1000 there are no decimals. Above it there are two decimals and a suffix, so 1234
		// gives $1.23K. The false argument drops the dollar sign.
		Assert.Equal("$999", new FastBigNumber(999).MoneyFormat());
		Assert.Equal("$1.23K", new FastBigNumber(1234).MoneyFormat());
		Assert.Equal("4.57M", new FastBigNumber(4567890).MoneyFormat(false));
		Assert.Equal("$-1.50B", new FastBigNumber(-1500000000L).MoneyFormat(true));
		Assert.Equal("$1.00aa", CoreExtensions.MoneyFormat(new FastBigNumber("1000000000000000000"), true));
		Assert.Equal("$7.77ba", "7.77e96".ParseBigFloat().MoneyFormat());
		Assert.Equal("1.50K", 1500u.MoneyFormat());
		// The percent is the change from 1: 1.2 gives +20% and 0.8 gives -20%.
		Assert.Equal("+20%", 1.2f.ToPercent());
		Assert.Equal("-20%", 0.8f.ToPercent());
	}

	[Fact]
	public void SaveCipherRoundTripsAndHidesTheText()
	{
		// Non-ASCII text plus a Sig field. The cipher must hide the field name, give different
		// bytes for the same text on each call, and round trip an empty string.
		var json = "{\"a\":\"Игрок\",\"m\":\"1y2z\",\"Sig\":\"00ff\"}";
		var bytes = json.Encrypt();
		Assert.Equal(json, bytes.Decrypt());
		Assert.DoesNotContain("Sig", Encoding.UTF8.GetString(bytes));
		Assert.NotEqual(bytes, json.Encrypt());
		Assert.Equal(string.Empty, string.Empty.Encrypt().Decrypt());
	}
}
