/*
 * Tracks one calibration download through a DownloadLibrary and turns its progress into bindable,
 * localized text. RunDownload loads the file, starts the download and blocks on an AutoResetEvent
 * until OnMessageReceived, which the constructor subscribes, sees the download response. Library
 * exceptions are mapped to a ReflashStatus and the Fail state. OnMessageReceived moves the state
 * to PreProgress or InProgress, records progress and an estimated remaining time, and forwards
 * restart messages to statusChanged handlers. A one-second timer, started at construction and
 * stopped on Success or Fail, raises the Progress and ElapsedTime notifications.
 */
using System;
using System.ComponentModel;
using System.Threading;
using CureCore;
using CURE;
using System.Timers;

namespace ReflashDownloader
{
	class DownloadMonitor : INotifyPropertyChanged
	{
		/// <summary>
		/// Passed to PropertyChanged through ToString, so each member must match the spelling of
		/// the public property it announces.
		/// </summary>
		private enum NotifiedProperty
		{
			EstimatedTime,
			DownloadStatusText,
			Progress,
			ElapsedTime,
			DownloadStatus
		}
		/// <summary>
		/// Start is the state at construction. The DownloadStatus setter keeps the timer running
		/// only in PreProgress and InProgress, and MarkSucceeded will not leave Fail.
		/// </summary>
		public enum DownloadState
		{
			Start,
			PreProgress,
			InProgress,
			Success,
			Fail
		}

		/// <summary>
		/// Backing delegate for the explicit PropertyChanged event, so RaisePropertyChanged can
		/// read it directly.
		/// </summary>
		private PropertyChangedEventHandler propertyChanged;
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				propertyChanged += value;
			}
			remove
			{
				propertyChanged -= value;
			}
		}

		public delegate void ReflashStatusHandler(ReflashStatusInfo info);
		/// <summary>
		/// Invoked only from OnMessageReceived, for restart messages, with a ReflashStatusInfo
		/// whose first argument is null.
		/// </summary>
		private ReflashStatusHandler statusChanged;

		public void AddStatusChanged(ReflashStatusHandler handler)
		{
			statusChanged += handler;
		}

		public void RemoveStatusChanged(ReflashStatusHandler handler)
		{
			statusChanged -= handler;
		}

		/// <summary>
		/// Free text kept for callers through GetNote and SetNote; nothing else here reads it.
		/// </summary>
		private string note;
		/// <summary>
		/// Created anew by each RunDownload call and set by OnMessageReceived on the download
		/// response; RunDownload waits on it with no timeout.
		/// </summary>
		private AutoResetEvent downloadDone;
		private ReflashStatusInfo.ReflashStatus reflashStatus;
		private DownloadState downloadState;
		private DownloadLibrary downloadLibrary;
		/// <summary>
		/// Taken in the constructor, so elapsed and estimated times count from construction, not
		/// from RunDownload.
		/// </summary>
		private DateTime startTime;
		private uint ecuAddress;
		private uint toolAddress;
		private string sourceCal;
		private string estimatedTime;
		private string elapsedTime;
		private int progress;
		private Language language;
		private System.Timers.Timer timer;
		/// <summary>
		/// Set only in RunDownload's NACK catch branch. Otherwise it keeps its default of zero,
		/// which DownloadStatusText reads as having no reason code.
		/// </summary>
		private CureResponseCode_t nackReasonCode;

		public string EcuAddr
		{
			get
			{
				return string.Format(StringLookup.GetString(18), ecuAddress);
			}
		}

		public string SourceCal
		{
			get
			{
				return sourceCal;
			}
		}

		public string GetNote()
		{
			return note;
		}

		public void SetNote(string value)
		{
			note = value;
		}

		public DownloadState DownloadStatus
		{
			get
			{
				return downloadState;
			}
			set
			{
				// Because of this guard, assigning the current state raises nothing.
				// OnMessageReceived relies on this and raises DownloadStatusText itself when the
				// state is already PreProgress.
				if (downloadState != value)
				{
					downloadState = value;
					// Success, Fail or Start stop the timer, which freezes ElapsedTime at its last
					// tick.
					if (downloadState == DownloadState.InProgress || downloadState == DownloadState.PreProgress)
					{
						timer.Start();
					}
					else
					{
						timer.Stop();
					}
					// Both names are raised because the status text is derived from
					// GetReflashStatus, not stored.
					RaisePropertyChanged(NotifiedProperty.DownloadStatus.ToString());
					RaisePropertyChanged(NotifiedProperty.DownloadStatusText.ToString());
				}
			}
		}

		public string DownloadStatusText
		{
			get
			{
				string text = "";
				// Failure statuses fill the FailToDownload format with a description. Progress
				// statuses use DescRunLocation as the format instead, and any unlisted status
				// becomes an unknown-error failure.
				switch (GetReflashStatus())
				{
					case ReflashStatusInfo.ReflashStatus.ReflashFailNoResponse:
						text = string.Format(language.GetString(Language.StringId.FailToDownload), language.GetString(Language.StringId.DescNoResponse));
						break;
					case ReflashStatusInfo.ReflashStatus.ReflashFailNack:
						text = language.GetString(Language.StringId.FailToDownload);
						// A nonzero code with a description fills the placeholder with that
						// description. A nonzero code that GetResponseCodeDescription cannot
						// describe leaves text as the unformatted FailToDownload string. Zero uses
						// DescNack.
						if (nackReasonCode > 0)
						{
							string description = GetResponseCodeDescription(nackReasonCode);
							if (!string.IsNullOrEmpty(description))
							{
								text = string.Format(language.GetString(Language.StringId.FailToDownload), description);
							}
						}
						else
						{
							text = string.Format(language.GetString(Language.StringId.FailToDownload), language.GetString(Language.StringId.DescNack));
						}
						break;
					case ReflashStatusInfo.ReflashStatus.DriverError:
						text = string.Format(language.GetString(Language.StringId.FailToDownload), language.GetString(Language.StringId.DescDriverError));
						break;
					case ReflashStatusInfo.ReflashStatus.FailToReadCalFile:
						text = string.Format(language.GetString(Language.StringId.FailToDownload), language.GetString(Language.StringId.DescFailToReadCalFile));
						break;
					case ReflashStatusInfo.ReflashStatus.ReflashSuccess:
						text = language.GetString(Language.StringId.DownloadComplete);
						break;
					case ReflashStatusInfo.ReflashStatus.InvalidCalFileCRC:
						text = string.Format(language.GetString(Language.StringId.FailToDownload), language.GetString(Language.StringId.DescInvalidCalFileCRC));
						break;
					case ReflashStatusInfo.ReflashStatus.InvalidUDSKey:
						text = string.Format(language.GetString(Language.StringId.FailToDownload), language.GetString(Language.StringId.DescInvalidUdsKey));
						break;
					case ReflashStatusInfo.ReflashStatus.UnsupportedEcuDetected:
						text = string.Format(language.GetString(Language.StringId.FailToDownload), language.GetString(Language.StringId.DescUnsupportedEcuDetected));
						break;
					case ReflashStatusInfo.ReflashStatus.RunLocation:
						text = string.Format(language.GetString(Language.StringId.DescRunLocation), language.GetString(Language.StringId.DescValidatingCalFile));
						break;
					case ReflashStatusInfo.ReflashStatus.EraseDefaultCal:
						text = string.Format(language.GetString(Language.StringId.DescRunLocation), language.GetString(Language.StringId.DescErasingDefaultCal));
						break;
					case ReflashStatusInfo.ReflashStatus.LoadingCalFile:
						text = string.Format(language.GetString(Language.StringId.DescRunLocation), language.GetString(Language.StringId.DescLoadingCalFile));
						break;
					case ReflashStatusInfo.ReflashStatus.IncompatibleBootLoaderVersion:
						text = string.Format(language.GetString(Language.StringId.DescIncompatibleBootLoaderVersion), language.GetString(Language.StringId.DescUpdateToolVersion));
						break;
					default:
						text = string.Format(language.GetString(Language.StringId.FailToDownload), language.GetString(Language.StringId.DescUnknownError));
						break;
				}
				return text;
			}
		}

		/// <summary>
		/// Returns string.Empty for any code not listed, which DownloadStatusText treats as having
		/// no description.
		/// </summary>
		public string GetResponseCodeDescription(CureResponseCode_t responseCode)
		{
			string result = string.Empty;
			switch (responseCode)
			{
				case CureResponseCode_t.CURE_RESP_NEGATIVE_RESPONSE:
					result = language.GetString(Language.StringId.DescNegativeResponse);
					break;
				case CureResponseCode_t.CURE_RESP_OUT_OF_RANGE:
					result = language.GetString(Language.StringId.DescOutOfRange);
					break;
				case CureResponseCode_t.CURE_RESP_BUFFER_OVERFLOW:
					result = language.GetString(Language.StringId.DescBufferOverflow);
					break;
				case CureResponseCode_t.CURE_RESP_GENERAL:
					result = language.GetString(Language.StringId.DescGeneral);
					break;
				case CureResponseCode_t.CURE_RESP_INVALID_DATA_CRC:
					result = language.GetString(Language.StringId.DescInvalidDataCrc);
					break;
				case CureResponseCode_t.CURE_RESP_INVALID_KEY:
					result = language.GetString(Language.StringId.DescInvalidKey);
					break;
				case CureResponseCode_t.CURE_RESP_INVALID_ID:
					result = language.GetString(Language.StringId.DescInvalidId);
					break;
				case CureResponseCode_t.CURE_RESP_DEVICE_LOCKED:
					result = language.GetString(Language.StringId.DescDeviceLocked);
					break;
				case CureResponseCode_t.CURE_RESP_ACCESS_CTRL:
					result = language.GetString(Language.StringId.DescAccessCtrl);
					break;
				case CureResponseCode_t.CURE_RESP_FLASH_ADDR:
					result = language.GetString(Language.StringId.DescFlashAddr);
					break;
				case CureResponseCode_t.CURE_RESP_FLASH_ERASE:
					result = language.GetString(Language.StringId.DescFlashErase);
					break;
				case CureResponseCode_t.CURE_RESP_DRIVER_VOLTAGE:
					result = language.GetString(Language.StringId.DescDriverVoltage);
					break;
				case CureResponseCode_t.CURE_RESP_DRIVER_INIT:
					result = language.GetString(Language.StringId.DescDriverInit);
					break;
				case CureResponseCode_t.CURE_RESP_FLASH:
					result = language.GetString(Language.StringId.DescFlash);
					break;
				case CureResponseCode_t.CURE_RESP_INVALID_LID:
					result = language.GetString(Language.StringId.DescInvalidLid);
					break;
				case CureResponseCode_t.CURE_RESP_INVALID_LID_SELECT:
					result = language.GetString(Language.StringId.DescInvalidLidSelect);
					break;
				case CureResponseCode_t.CURE_RESP_INVALID_HASH_VERSION:
					result = language.GetString(Language.StringId.DescInvalidHashVersion);
					break;
				case CureResponseCode_t.CURE_RESP_INVALID_LID_VERSION:
					result = language.GetString(Language.StringId.DescInvalidLidVersion);
					break;
				case CureResponseCode_t.CURE_RESP_INVALID_SBL_LENGTH:
					result = language.GetString(Language.StringId.DescInvalidSblLength);
					break;
				case CureResponseCode_t.CURE_RESP_NON_FATAL:
					result = language.GetString(Language.StringId.DescNonFatal);
					break;
				case CureResponseCode_t.CURE_RESP_WRITE_COMPLETE:
					result = language.GetString(Language.StringId.DescWriteComplete);
					break;
				case CureResponseCode_t.CURE_RESP_READ_COMPLETE:
					result = language.GetString(Language.StringId.DescReadComplete);
					break;
				case CureResponseCode_t.CURE_RESP_RESET_COMPLETE:
					result = language.GetString(Language.StringId.DescResetComplete);
					break;
				case CureResponseCode_t.CURE_RESP_CLEAR_COMPLETE:
					result = language.GetString(Language.StringId.DescClearComplete);
					break;
				case CureResponseCode_t.CURE_RESP_VERIFY_FAILURE:
					result = language.GetString(Language.StringId.DescVerifyFailure);
					break;
				case CureResponseCode_t.CURE_RESP_ERASE_FAILURE:
					result = language.GetString(Language.StringId.DescEraseFailure);
					break;
				case CureResponseCode_t.CURE_RESP_WRITE_FAILURE:
					result = language.GetString(Language.StringId.DescWriteFailure);
					break;
				case CureResponseCode_t.CURE_RESP_READ_FAILURE:
					result = language.GetString(Language.StringId.DescReadFailure);
					break;
				case CureResponseCode_t.CURE_RESP_RESET_FAILURE:
					result = language.GetString(Language.StringId.DescResetFailure);
					break;
				case CureResponseCode_t.CURE_RESP_CLEAR_FAILURE:
					result = language.GetString(Language.StringId.DescClearFailure);
					break;
				case CureResponseCode_t.CURE_RESP_BUSY:
					result = language.GetString(Language.StringId.DescBusy);
					break;
			}
			return result;
		}

		public string ElapsedTime
		{
			get
			{
				return elapsedTime;
			}
			// Only compares and stores. The notification for ElapsedTime comes from OnTimerElapsed
			// on every tick.
			private set
			{
				if (elapsedTime != value)
				{
					elapsedTime = value;
				}
			}
		}

		public string EstimatedTime
		{
			get
			{
				return estimatedTime;
			}
			// Unlike ElapsedTime and Progress, a change here is announced at once, on the thread
			// that sets it.
			private set
			{
				if (estimatedTime != value)
				{
					estimatedTime = value;
					RaisePropertyChanged(NotifiedProperty.EstimatedTime.ToString());
				}
			}
		}

		public int Progress
		{
			get
			{
				return progress;
			}
			// Raises no notification itself. The timer announces Progress each second, so a view
			// sees new progress within about one tick.
			private set
			{
				if (progress != value)
				{
					progress = value;
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread, because the timer has no SynchronizingObject, so
		/// PropertyChanged handlers are called off the thread that created this object.
		/// </summary>
		private void OnTimerElapsed(object sender, ElapsedEventArgs e)
		{
			TimeSpan timeSpan = DateTime.Now - startTime;
			ElapsedTime = string.Format(language.GetString(Language.StringId.FormatElapsedTime), FormatTimeSpan(timeSpan));
			RaisePropertyChanged(NotifiedProperty.Progress.ToString());
			RaisePropertyChanged(NotifiedProperty.ElapsedTime.ToString());
		}

		/// <summary>
		/// Builds the text from three parts of the span, each made by TimeSpan.ToString with a
		/// lookup format string. A part equal to lookup string 62 is left out, so a span where all
		/// three parts match it yields an empty string.
		/// </summary>
		private string FormatTimeSpan(TimeSpan span)
		{
			string text = string.Empty;
			string minutes = span.ToString(StringLookup.GetString(38));
			string seconds = span.ToString(StringLookup.GetString(46));
			string milliseconds = span.ToString(StringLookup.GetString(54));
			if (minutes != StringLookup.GetString(62))
			{
				// Each included part is followed by lookup string 70, its localized unit name and,
				// except for the last part, lookup string 70 again.
				text = text + minutes + StringLookup.GetString(70) + language.GetString(Language.StringId.MinuteString) + StringLookup.GetString(70);
			}
			if (seconds != StringLookup.GetString(62))
			{
				text = text + seconds + StringLookup.GetString(70) + language.GetString(Language.StringId.SecondString) + StringLookup.GetString(70);
			}
			if (milliseconds != StringLookup.GetString(62))
			{
				text = text + milliseconds + StringLookup.GetString(70) + language.GetString(Language.StringId.MilliSecond);
			}
			return text;
		}

		/// <summary>
		/// Subscribes to the library's messages and starts the one-second timer at once, so
		/// ElapsedTime begins ticking before RunDownload is called.
		/// </summary>
		public DownloadMonitor(uint ecuAddr, string sourceCalName, DownloadLibrary library, Language lang, uint toolAddr = 255u)
		{
			ecuAddress = ecuAddr;
			toolAddress = toolAddr;
			sourceCal = sourceCalName;
			startTime = DateTime.Now;
			downloadLibrary = library;
			downloadLibrary.OnMsgReceived += OnMessageReceived;
			language = lang;
			downloadState = DownloadState.Start;
			timer = new System.Timers.Timer(1000.0);
			timer.Elapsed += OnTimerElapsed;
			timer.Start();
		}

		/// <summary>
		/// Fail is final here: the call is ignored, so a failure recorded by RunDownload is not
		/// overwritten.
		/// </summary>
		public void MarkSucceeded()
		{
			if (DownloadState.Fail != DownloadStatus)
			{
				SetReflashStatus(ReflashStatusInfo.ReflashStatus.ReflashSuccess);
				DownloadStatus = DownloadState.Success;
			}
		}

		/// <summary>
		/// Blocks the calling thread until the download response arrives or the library throws. On
		/// return it records ReflashSuccess but leaves DownloadStatus for MarkSucceeded to set.
		/// </summary>
		public void RunDownload(string connection, int channel, string calFilePath)
		{
			try
			{
				downloadDone = new AutoResetEvent(false);
				// A null or empty path skips loading and downloading and fails with
				// FailToReadCalFile.
				if (!string.IsNullOrEmpty(calFilePath))
				{
					downloadLibrary.loadFile(calFilePath);
					downloadLibrary.executeDownload(connection, channel, ecuAddress, toolAddress);
					// Released by OnMessageReceived on CURE_RESPID_DOWNLOAD; nothing else sets
					// this event.
					downloadDone.WaitOne();
					SetReflashStatus(ReflashStatusInfo.ReflashStatus.ReflashSuccess);
				}
				else
				{
					SetReflashStatus(ReflashStatusInfo.ReflashStatus.FailToReadCalFile);
					DownloadStatus = DownloadState.Fail;
				}
			}
			catch (CureException ex)
			{
				// Several library errors share one status; for example, four of them map to
				// FailToReadCalFile. Only the NACK case also keeps a reason code for
				// DownloadStatusText.
				switch (ex.getErrorType())
				{
					case CureErrorType_t.CURE_ERR_QUEUE_OVERFLOW:
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.ReflashFailNoResponse);
						break;
					case CureErrorType_t.CURE_ERR_SERVICE_FINISH_NACK:
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.ReflashFailNack);
						nackReasonCode = ex.getNackReasonCode();
						break;
					case CureErrorType_t.CURE_ERR_INVALID_LOGICAL_LINK_STATE:
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.DriverError);
						break;
					case CureErrorType_t.CURE_ERR_KEY_OFF:
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.InvalidCalFileCRC);
						break;
					case CureErrorType_t.CURE_ERR_LAZY_LOADING_LOADS:
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.FailToReadCalFile);
						break;
					case CureErrorType_t.CURE_ERR_MD5_HASH_NOT_VALIDATED:
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.FailToReadCalFile);
						break;
					case CureErrorType_t.CURE_ERR_LOAD_END_FAIL_TO_SEND:
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.FailToReadCalFile);
						break;
					case CureErrorType_t.CURE_ERR_INVALID_LID:
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.FailToReadCalFile);
						break;
					case CureErrorType_t.CURE_ERR_INVALID_PERIPHERAL:
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.InvalidUDSKey);
						break;
					case CureErrorType_t.CURE_ERR_XML_MULTIPLE_SBL_ID:
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.UnsupportedEcuDetected);
						break;
					default:
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.UnknownError);
						break;
				}
				DownloadStatus = DownloadState.Fail;
			}
			catch
			{
				// Any other exception type ends the same way, with UnknownError and Fail.
				SetReflashStatus(ReflashStatusInfo.ReflashStatus.UnknownError);
				DownloadStatus = DownloadState.Fail;
			}
			// Reached after success and after each caught failure, including the empty-path case
			// where no file was loaded.
			downloadLibrary.unloadFile();
		}

		public ReflashStatusInfo.ReflashStatus GetReflashStatus()
		{
			return reflashStatus;
		}

		private void SetReflashStatus(ReflashStatusInfo.ReflashStatus status)
		{
			reflashStatus = status;
		}

		/// <summary>
		/// Copies the delegate first, so a handler removed on another thread between the null check
		/// and the call cannot cause a null invocation.
		/// </summary>
		private void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = propertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private CureMsgReturnType_t OnMessageReceived(Message message)
		{
			// Parameters are read by their position in the values' enumeration order. Any
			// exception here, such as a missing parameter or a failed cast, is caught below, and
			// the message is still answered with CONTINUE.
			System.Collections.IEnumerator enumerator = message.getParameters().Values.GetEnumerator();
			try
			{
				// For status notifications, only the first parameter is checked, for text
				// containing lookup string 76.
				if (MsgID_t.CURE_MSGID_NOT_RESP_STATUS.Equals(message.getIdentifier()))
				{
					enumerator.MoveNext();
					if (((MessageParam)enumerator.Current).stringValue.Contains(StringLookup.GetString(76)))
					{
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.IncompatibleBootLoaderVersion);
						// When the state is already PreProgress, the setter would raise nothing,
						// so the text change is announced directly. Otherwise, entering
						// PreProgress raises both names and starts the timer. The same pattern
						// repeats below.
						if (DownloadStatus == DownloadState.PreProgress)
						{
							RaisePropertyChanged(NotifiedProperty.DownloadStatusText.ToString());
						}
						else
						{
							DownloadStatus = DownloadState.PreProgress;
						}
					}
				}
				else if (MsgID_t.CURE_RESPID_UPLOAD.Equals(message.getIdentifier()))
				{
					enumerator.MoveNext();
					MessageParam param = (MessageParam)enumerator.Current;
					// If the first parameter contains lookup string 144, the status becomes
					// LoadingCalFile. If it exactly equals lookup string 200, the status becomes
					// RunLocation. Any other value changes nothing.
					if (param.stringValue.Contains(StringLookup.GetString(144)))
					{
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.LoadingCalFile);
						if (DownloadStatus == DownloadState.PreProgress)
						{
							RaisePropertyChanged(NotifiedProperty.DownloadStatusText.ToString());
						}
						else
						{
							DownloadStatus = DownloadState.PreProgress;
						}
					}
					else if (string.Compare(param.stringValue, StringLookup.GetString(200)) == 0)
					{
						SetReflashStatus(ReflashStatusInfo.ReflashStatus.RunLocation);
						if (DownloadStatus == DownloadState.PreProgress)
						{
							RaisePropertyChanged(NotifiedProperty.DownloadStatusText.ToString());
						}
						else
						{
							DownloadStatus = DownloadState.PreProgress;
						}
					}
				}
				else if (MsgID_t.CURE_RESPID_PROGRAM.Equals(message.getIdentifier()))
				{
					// Each program response sets InProgress; after the first one, the repeated
					// assignments raise nothing.
					DownloadStatus = DownloadState.InProgress;
					// MoveNext runs before the count test, so the loop calls it four times and
					// leaves Current on the fourth parameter. That parameter's floatValue is taken
					// as the percentage.
					for (int skipped = 0; enumerator.MoveNext() && skipped < 3; skipped++)
					{
					}
					MessageParam param = (MessageParam)enumerator.Current;
					// The cast truncates, so 5.9 becomes 5 and produces no estimate below.
					Progress = (int)param.floatValue;
					if (Progress > 5)
					{
						TimeSpan timeSpan = DateTime.Now - startTime;
						// Multiplies the elapsed seconds per percent by the percent left. With 60
						// s elapsed at 25.0, the result is 60 / 25 * 75 = 180 s. The divisor is
						// the float value, but the multiplier uses the truncated Progress, so 37.8
						// gives 63 percent left.
						long remainingSeconds = (long)(timeSpan.TotalSeconds / param.floatValue * (100 - Progress));
						if (remainingSeconds > 0)
						{
							// Turns whole seconds into a TimeSpan; any fraction of a second was
							// dropped by the cast to long.
							TimeSpan remaining = new TimeSpan(remainingSeconds * TimeSpan.TicksPerSecond);
							EstimatedTime = string.Format(language.GetString(Language.StringId.FormatEstimatedTime), FormatTimeSpan(remaining));
						}
						else
						{
							// A projection of zero or less, as at 100 percent, clears the
							// estimate.
							EstimatedTime = string.Empty;
						}
					}
				}
				else if (MsgID_t.CURE_RESPID_DOWNLOAD.Equals(message.getIdentifier()))
				{
					// The final response forces 100 percent and clears the estimate before
					// releasing RunDownload's wait.
					Progress = 100;
					EstimatedTime = string.Empty;
					downloadDone.Set();
				}
				else if (MsgID_t.CURE_TRYING_TO_RESTART_SECONDARY_PROGRAM.Equals(message.getIdentifier()))
				{
					// Restart messages go to AddStatusChanged subscribers instead of changing the
					// state or status here.
					statusChanged(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.KeySwitchOff));
				}
				else if (MsgID_t.CURE_TRYING_TO_RESTART_PRIMARY_PROGRAM.Equals(message.getIdentifier()))
				{
					statusChanged(new ReflashStatusInfo(null, ReflashStatusInfo.ReflashStatus.KeySwitchON));
				}
			}
			catch { }
			// Every path returns CONTINUE, whether or not the message was handled.
			return CureMsgReturnType_t.CURE_MSG_RETURN_CONTINUE;
		}
	}
}
