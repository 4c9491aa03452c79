using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Xunit;
using ZalvaTro.Base;

// Logging and ApplicationSettings are process-wide statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalvaTro.Base.Tests;

public class LoggingTests {
	private sealed class RecordingProvider : ILoggingProvider {
		public readonly List<string> Calls = new List<string>();
		private string _correlationId;

		public ILog Logger { get; } = new DefaultLogAdapter();
		public ILog AuxLogger { get; } = new DefaultLogAdapter();
		public ILog InteractionLogger { get; } = new DefaultLogAdapter();
		public ILog ReportDataLogger { get; } = new DefaultLogAdapter();
		public bool IsDebugEnabled => false;
		public bool IsInfoEnabled => false;
		public LogLevel RootLevel { get; set; }

		public void SetCorrelationId(string correlationId) => _correlationId = correlationId;
		public string GetCorrelationId() => _correlationId;
		public void SetLoggingLevel(string logLevel) => Calls.Add("level " + logLevel);
		public void LogAdmin(string message) => Calls.Add("admin1 " + message);
		public void LogAdmin(string message, Exception ex) => Calls.Add($"admin {message} {ex?.Message ?? "null"}");
		public void Write(LogLevel level, string message, Exception ex) => Calls.Add($"write {level} {message} {ex?.Message}");
		public void RollLog(string toDirectory, LogFileType logTypes) => Calls.Add($"roll {toDirectory} {logTypes}");
		public void MoveLogFiles(string sourceLogPath, string toDirectory, bool moveOriginal) => Calls.Add($"move {sourceLogPath} {toDirectory} {moveOriginal}");
		public IDictionary<string, string> PauseLogging() => new Dictionary<string, string> { ["app"] = "app.log" };
		public void ResumeLogging(string logFolderPath, IDictionary<string, string> pausedLogFileNames) => Calls.Add($"resume {logFolderPath} {pausedLogFileNames.Count}");
		public void Disable() => Calls.Add("disable");
	}

	[Fact]
	public void FacadeForwardsToRegisteredProvider() {
		var provider = new RecordingProvider();
		try {
			Logging.RegisterLogProvider(provider);

			Assert.Same(provider.Logger, Logging.Logger);
			Assert.Same(provider.ReportDataLogger, Logging.ReportDataLogger);
			Logging.Write(LogLevel.Error, "boom", new InvalidOperationException("x"));
			Logging.LogAdmin("started");
			Logging.SetLoggingLevel("Debug");
			Logging.SetCorrelationId("c-1");
			Logging.RootLevel = LogLevel.Warn;
			var paused = Logging.PauseLogging();
			Logging.ResumeLogging("logs", paused);

			Assert.Equal(new[] { "write Error boom x", "admin started null", "level Debug", "resume logs 1" }, provider.Calls);
			Assert.Equal("c-1", Logging.GetCorrelationId());
			Assert.Equal(LogLevel.Warn, provider.RootLevel);
		} finally {
			Logging.RegisterLogProvider(new DefaultProvider());
		}
	}

	[Fact]
	public void NullProviderIsRefusedAndPreviousOneKept() {
		var provider = new RecordingProvider();
		try {
			Logging.RegisterLogProvider(provider);
			Assert.Throws<ArgumentNullException>(() => Logging.RegisterLogProvider(null));
			Logging.Disable();
			Assert.Equal(new[] { "disable" }, provider.Calls);
		} finally {
			Logging.RegisterLogProvider(new DefaultProvider());
		}
	}
}

public class MathUtilTests {
	[Theory]
	// crossing diagonals meet in the middle
	[InlineData(0, 0, 2, 2, 0, 2, 2, 0, IntersectionType.Point, 1, 1, 0, 0)]
	// collinear segments share the stretch from (1,0) to (2,0)
	[InlineData(0, 0, 2, 0, 1, 0, 3, 0, IntersectionType.Overlap, 1, 0, 2, 0)]
	// collinear segments touching end to end meet in one point
	[InlineData(0, 0, 1, 0, 1, 0, 2, 0, IntersectionType.Point, 1, 0, 0, 0)]
	// parallel, and collinear but apart
	[InlineData(0, 0, 1, 0, 0, 1, 1, 1, IntersectionType.Disjoint, 0, 0, 0, 0)]
	[InlineData(0, 0, 1, 0, 2, 0, 3, 0, IntersectionType.Disjoint, 0, 0, 0, 0)]
	// lines cross, but beyond the end of the first segment
	[InlineData(0, 0, 1, 1, 3, 0, 0, 3, IntersectionType.Disjoint, 0, 0, 0, 0)]
	public void Intersection(double ax1, double ay1, double ax2, double ay2, double bx1, double by1, double bx2, double by2,
		IntersectionType expected, double px, double py, double epx, double epy) {
		var result = MathUtil.Intersection(ax1, ay1, ax2, ay2, bx1, by1, bx2, by2, out var rx, out var ry, out var rex, out var rey);

		Assert.Equal(expected, result);
		Assert.Equal(new[] { px, py, epx, epy }, new[] { rx, ry, rex, rey });
	}

	[Fact]
	public void MulDivUsesA64BitProductAndTruncates() {
		// 1e6 * 1e6 overflows an int; the quotient fits again.
		Assert.Equal(1_000_000, MathUtil.MulDiv(1_000_000, 1_000_000, 1_000_000));
		Assert.Equal(3, MathUtil.MulDiv(7, 1, 2));
		Assert.Equal(-3, MathUtil.MulDiv(-7, 1, 2));
		Assert.Throws<DivideByZeroException>(() => MathUtil.MulDiv(1, 1, 0));
		Assert.Throws<OverflowException>(() => MathUtil.MulDiv(int.MaxValue, 2, 1));
	}
}

public class DoubleUtilTests {
	[Fact]
	public void ComparisonsTolerateRoundingNoise() {
		Assert.True(DoubleUtil.AreClose(0.1 + 0.2, 0.3));
		Assert.True(DoubleUtil.AreClose(1e6, 1e6 + 1e-10));
		Assert.False(DoubleUtil.AreClose(1.0, 1.0001));
		Assert.False(DoubleUtil.AreClose(double.NaN, double.NaN));
		Assert.True(DoubleUtil.AreClose(double.PositiveInfinity, double.PositiveInfinity));

		Assert.False(DoubleUtil.GreaterThan(0.1 + 0.2, 0.3));
		Assert.True(DoubleUtil.GreaterThan(2, 1));
		Assert.True(DoubleUtil.GreaterThanOrEqual(0.3, 0.1 + 0.2));
		Assert.True(DoubleUtil.LessThanOrEqual(0.1 + 0.2, 0.3));
		Assert.False(DoubleUtil.LessThan(0.3, 0.1 + 0.2));

		Assert.True(DoubleUtil.IsZero(1e-16));
		Assert.False(DoubleUtil.IsZero(1e-10));
	}
}

public class HashHelperTests {
	[Fact]
	public void CombinedHashDependsOnOrderAndTreatsDefaultsAsZero() {
		Assert.NotEqual(HashHelper.GetHashCode(1, 2), HashHelper.GetHashCode(2, 1));
		Assert.Equal(HashHelper.GetHashCode<string, int>(null, 0), HashHelper.GetHashCode<string, int>(default, default));
		Assert.Equal(0, HashHelper.GetHashCode<string, int, string>(null, 0, null));
		Assert.Equal(HashHelper.GetHashCode(new[] { "a", "b" }), HashHelper.GetHashCode((IEnumerable<string>)new List<string> { "a", "b" }));
	}

	[Fact]
	public void StringHashes() {
		// Deterministic: the same value in every process (used for cache file names).
		Assert.Equal(1093630535, HashHelper.GetDeterministicHashCode("ab"));
		Assert.Equal(0, HashHelper.GetDeterministicHashCode((string)null));
		Assert.Equal(HashHelper.GetCaseInsensitiveHashCode("Abc"), HashHelper.GetCaseInsensitiveHashCode("aBC"));
		Assert.Equal(0, HashHelper.GetFuzzyCaseInsensitiveHashCode(""));
		Assert.Equal(0, HashHelper.GetFuzzyHashCode(null));
	}

	[Fact]
	public void EqualDictionariesFilledInAnotherOrderHashTheSame() {
		var first = new Dictionary<string, string> { ["a"] = "x", ["b"] = "y" };
		var second = new Dictionary<string, string> { ["b"] = "y", ["a"] = "x" };
		Assert.True(EqualsHelpers.DictionaryEquals(first, second));
		Assert.Equal(EqualsHelpers.DictionaryGetHashCode(first), EqualsHelpers.DictionaryGetHashCode(second));
	}
}

public class TextTests {
	[Fact]
	public void StringsMatchTreatsNullAsEmpty() {
		Assert.True(Text.StringsMatch(null, ""));
		Assert.True(Text.StringsMatch("Abc", "aBC", StringComparison.OrdinalIgnoreCase));
		Assert.False(Text.StringsMatch("Abc", "aBC"));
		Assert.False(Text.StringsMatch(null, "x"));
	}

	[Fact]
	public void PerlStyleRegexOptionsSkipsUnknownLetters() {
		Assert.Equal(RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Multiline, Text.PerlStyleRegexOptions("ism"));
		Assert.Equal(RegexOptions.IgnoreCase, Text.PerlStyleRegexOptions("ix"));
		Assert.Equal(RegexOptions.None, Text.PerlStyleRegexOptions(""));
	}

	[Theory]
	// a true/false value is swapped for its opposite in the case the user typed
	[InlineData("Yes", "no", "No")]
	[InlineData("YES", "no", "NO")]
	[InlineData("yes", "NO", "no")]
	[InlineData("yEs", "no", "no")]
	[InlineData("Y", "no", "NO")]
	public void CaseStateCarriesOver(string typed, string replacement, string expected) {
		Assert.Equal(expected, Text.ApplyCaseState(replacement, Text.WordCaseState(typed)));
	}

	[Fact]
	public void SmallHelpers() {
		Assert.Equal("a b", Text.RemoveQuotes("\"a b\""));
		Assert.Equal("'a\"", Text.RemoveQuotes("'a\""));
		Assert.Equal("'", Text.RemoveQuotes("'"));
		Assert.Equal("0aff", Text.HexString(new byte[] { 10, 255 }));
		Assert.Equal("outer ", Text.RemoveServerSideStackTrace("outer ---> inner"));
		Assert.Equal("a" + Environment.NewLine + "b" + Environment.NewLine, Text.EnsureFullNewLine("a\r\nb\n"));
		Assert.Equal("1, 2, and 3", Text.PrettyJoinItems(",", "and", true, new[] { 1, 2, 3 }));
		Assert.Equal("1 and 2", Text.PrettyJoinItems(",", "and", true, new[] { 1, 2 }));
		Assert.Null("  ".AsNullIfWhiteSpace());
	}
}

public class ApplicationSettingsTests {
	[Fact]
	public void KeysAreCaseInsensitiveAfterAddAndLoad() {
		try {
			ApplicationSettings.AddSetting("Timeout", "5");
			Assert.Equal("5", ApplicationSettings.RetrieveSetting("TIMEOUT"));

			Assert.True(ApplicationSettings.LoadSettingsCollection(new NameValueCollection { { "ServerUrl", "http://127.0.0.1" } }));
			Assert.Equal("http://127.0.0.1", ApplicationSettings.RetrieveSetting("serverurl"));
			Assert.Null(ApplicationSettings.RetrieveSetting("timeout"));
		} finally {
			ApplicationSettings.ClearSettings();
		}
	}

	[Fact]
	public void LoadWithKeysDifferingOnlyByCaseFailsAndLeavesStoreEmpty() {
		try {
			ApplicationSettings.AddSetting("Old", "1");
			var collection = new NameValueCollection(StringComparer.Ordinal) { { "a", "1" }, { "A", "2" } };

			Assert.False(ApplicationSettings.LoadSettingsCollection(collection));
			Assert.Null(ApplicationSettings.RetrieveSetting("Old"));
			Assert.Throws<ArgumentNullException>(() => ApplicationSettings.LoadSettingsCollection(null));
		} finally {
			ApplicationSettings.ClearSettings();
		}
	}
}
