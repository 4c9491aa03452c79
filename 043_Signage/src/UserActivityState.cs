/*
 * Tracks the tick count of the last user activity and derives the idle duration from it. The stamp
 * is set by Reset or pulled forward from the Win32 last-input time by Update, and it is shared
 * under _lock. TimeSinceLastInput asks the system directly and ignores the stored stamp.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ContentManager.Util;
using static Logging;

namespace Signage {
	public class UserActivityState {
		public UserActivityState() {
		}

		private uint? _lastActivityTickCount;
		public uint? LastActivityTickCount {
			get {
				lock(_lock) {
					return _lastActivityTickCount;
				}
			}
		}

		public TimeSpan InactivityDuration {
			get {
				lock(_lock) {
					if(_lastActivityTickCount.HasValue) {
						// Before any Reset or successful Update the duration is zero; a negative
						// difference is clamped to zero.
						return TimeSpan.FromMilliseconds(Math.Max(Environment.TickCount - (int)_lastActivityTickCount.Value, 0));
					}
					else {
						return TimeSpan.Zero;
					}
				}
			}
		}

		private readonly object _lock = new object();

		public void Reset() {
			if(Logger.IsDebugEnabled) { Logger.Debug("Resetting idle timer."); }

			lock(_lock) {
				_lastActivityTickCount = (uint)Environment.TickCount;
			}
		}

		/// <summary>
		/// Returns null without touching state when the system query fails. Otherwise the stamp
		/// only moves forward: input older than a Reset leaves the Reset stamp in place.
		/// </summary>
		public uint? Update() {
			PInvoke.LASTINPUTINFO info;
			bool success = TryGetLastInputInfo(out info);
			if(!success) {
				return null;
			}

			lock(_lock) {
				if(!_lastActivityTickCount.HasValue || info.dwTime > _lastActivityTickCount.Value) {
#pragma warning disable CC0004
					_lastActivityTickCount = (uint)info.dwTime;
#pragma warning restore CC0004
				}

				return _lastActivityTickCount;
			}
		}

		private static bool TryGetLastInputInfo(out PInvoke.LASTINPUTINFO lastInputInfo) {
			lastInputInfo = new PInvoke.LASTINPUTINFO { dwTime = 0 };
			// LASTINPUTINFO must carry its own size in cbSize before GetLastInputInfo is called.
			lastInputInfo.cbSize = Marshal.SizeOf(lastInputInfo);
			return PInvoke.GetLastInputInfo(ref lastInputInfo);
		}

		public static TimeSpan TimeSinceLastInput() {
			PInvoke.LASTINPUTINFO info;
			if(TryGetLastInputInfo(out info)) {
				// Environment.TickCount can easily wrap back to zero.
				var mseconds = Environment.TickCount - info.dwTime;
				if(mseconds <= 0) {
					return TimeSpan.Zero;
				}
				else {
					return TimeSpan.FromMilliseconds(mseconds);
				}
			}
			else {
				return TimeSpan.Zero;
			}
		}
	}
}
