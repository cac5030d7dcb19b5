/*
 * A trigger time on a track with a lead-in before it and a lead-out after it, spanning Start =
 * Time − LeadIn to Finish = Time + LeadOut. Time is the stored anchor, and setting Start or Finish
 * moves Time while the leads stay unchanged. Each setter raises PropertyChanged for every property
 * it affects. The string *Xml properties carry the TimeSpans as XML duration attributes.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LaunchPad.Core 
{
	/// <summary>
	/// Trigger event added to a track.
	/// </summary>
	public class TrackEvent : INotifyPropertyChanged
	{
		/// <summary>
		/// The default event has zero time, lead-in and lead-out.
		/// </summary>
		public TrackEvent() : this(TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero) { }

		public TrackEvent(TimeSpan time, TimeSpan leadIn, TimeSpan leadOut)
		{
			// LeadIn goes first, so that Time is clamped against it.
			LeadIn = leadIn;
			Time = time;
			LeadOut = leadOut;
		}

		private TimeSpan _leadIn;
		[XmlIgnore]
		public TimeSpan LeadIn
		{
			get
			{
				return _leadIn;
			}
			set
			{
				if (_leadIn != value)
				{
					_leadIn = value;
					
					OnPropertyChanged("LeadIn");
					// Start is derived from LeadIn, so it is notified too, while Finish does not
					// depend on LeadIn.
					OnPropertyChanged("Start");
				}
			}
		}

		/// <summary>
		/// XmlConvert writes durations in the XML schema format, for example 1.5 seconds as PT1.5S.
		/// </summary>
		[XmlAttribute("LeadIn", DataType = "duration")]
		public string LeadInXml
		{
			get
			{
				return System.Xml.XmlConvert.ToString(LeadIn);
			}
			set
			{
				LeadIn = System.Xml.XmlConvert.ToTimeSpan(value);
			}
		}

		private TimeSpan _time;
		[XmlIgnore]
		public TimeSpan Time
		{
			get
			{
				return _time;
			}
			set
			{
				TimeSpan newTime = value;

				// make sure that 'time' never goes negative.
				if (newTime - LeadIn < TimeSpan.Zero)
				{
					// For example, with LeadIn 2 s a value of 1 s becomes 2 s, so Start is 0.
					newTime = LeadIn;
				}

				if (_time != newTime)
				{
					_time = newTime;

					// Description, Start and Finish all derive from Time.
					OnPropertyChanged("Time");
					OnPropertyChanged("Description");
					OnPropertyChanged("Start");
					OnPropertyChanged("Finish");
				}
			}
		}

		[XmlAttribute("Time", DataType="duration")]
		public string TimeXml
		{
			get
			{
				return System.Xml.XmlConvert.ToString(Time);
			}
			set
			{
				Time = System.Xml.XmlConvert.ToTimeSpan(value);
			}
		}

		private TimeSpan _leadOut;
		[XmlIgnore]
		public TimeSpan LeadOut
		{
			get
			{
				return _leadOut;
			}
			set
			{
				if (LeadOut != value)
				{
					_leadOut = value;
					
					OnPropertyChanged("LeadOut");
					OnPropertyChanged("Finish");
				}
			}
		}

		[XmlAttribute("LeadOut", DataType = "duration")]
		public string LeadOutXml
		{
			get
			{
				return System.Xml.XmlConvert.ToString(LeadOut);
			}
			set
			{
				LeadOut = System.Xml.XmlConvert.ToTimeSpan(value);
			}
		}

		[XmlIgnore]
		public TimeSpan Start
		{
			get
			{
				return Time - LeadIn;
			}
			set
			{
				TimeSpan newValue = value;

				if (newValue < TimeSpan.Zero)
				{
					newValue = TimeSpan.Zero;
				}

				if (Start != value)
				{
					// For example, with LeadIn 2 s, setting Start to 5 s sets Time to 7 s; a
					// negative Start is first raised to 0.
					Time = newValue + LeadIn;
				}
			}
		}

		[XmlIgnore]
		public TimeSpan Finish
		{
			get
			{
				return Time + LeadOut;
			}
			set
			{
				if (Finish != value)
				{
					// This goes through the Time setter, so a Finish that would push Start below
					// zero is clamped there.
					Time = value - LeadOut;
				}
			}
		}

		private TrackEventState _state;
		[XmlIgnore]
		public TrackEventState State
		{
			get
			{
				return _state;
			}
			set
			{
				if (_state != value)
				{
					_state = value;
					OnPropertyChanged("State");
				}
			}
		}

		public void NudgeLeft()
		{
			// Nudges go through the Time setter, so nudging left stops once Start reaches 0.
			Time -= TimeSpan.FromMilliseconds(100);
		}

		public void NudgeRight()
		{
			Time += TimeSpan.FromMilliseconds(100);
		}

		public bool Intersects(TimeSpan time)
		{
			// This comparison is strict: a time exactly at Start or Finish does not count.
			return Start < time && Finish > time;
		}

		public bool Intersects(TimeSpan start, TimeSpan finish)
		{
			// This comparison is inclusive, so spans that only touch, such as 0–5 s and 5–8 s,
			// intersect.
			return Start <= finish && Finish >= start;
		}

		public bool Intersects(TrackEvent other)
		{
			return this.Intersects(other.Start, other.Finish);
		}

		#region UI

		public string Description
		{
			get
			{
				// The "g" format gives a short general time string for display.
				return Time.ToString("g");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		#endregion UI
	}
}
