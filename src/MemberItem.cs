/*
 * MemberItem stores one member's profile as strings, serialized to XML under fixed element names,
 * together with the downloaded feedback, which is not serialized. CountFeedback sorts each
 * feedback item into four RecentRating buckets by its date, rating and whether it came from a
 * buyer or a seller. RecentRating holds the counts for one period as numeric strings. The bucket
 * array is indexed by casting a RecentRatingPeriods value to int, so its order has to follow that
 * enum.
 */
using System;
using System.Xml.Serialization;

namespace eBayFeedbackViewer
{
	/// <summary>
	/// A class containing all known information about a given user but the user's
	/// account.
	/// </summary>
	[Serializable()]
	public class MemberItem
	{
		private string _MemberSince;

		[XmlElement("USER_ID")]
		public string UserID
		{
			get { return _UserID; }
			set { _UserID = value; }
		}
		/// <summary>
		/// IsEmpty starts true, so the first page read for the member also fills in the profile
		/// fields. It is not serialized, so a member restored from settings starts empty again.
		/// </summary>
		private bool _IsEmpty = true;
		[XmlElement("FEEDBACK_SCORE")]
		public string FeedbackScore
		{
			get { return _FeedbackScore; }
			set { _FeedbackScore = value; }
		}
		private string _FeedbackScore = "";

		[XmlElement("FEEDBACK_PERCENTAGE")]
		public string FeedbackPercent
		{
			get { return _FeedbackPercent; }
			set { _FeedbackPercent = value; }
		}
		private string _FeedbackPercent = "";

		/// <summary>
		/// The element name is read from saved settings files as written. Renaming it would leave
		/// stored counts unread.
		/// </summary>
		[XmlElement("POSTIVE_COUNT")]
		public string PostiveCount
		{
			get { return _PostiveCount; }
			set { _PostiveCount = value; }
		}
		private string _PostiveCount = "";

		[XmlElement("NEGATIVE_COUNT")]
		public string NegativeCount
		{
			get { return _NegativeCount; }
			set { _NegativeCount = value; }
		}
		private string _NegativeCount = "";

		[XmlElement("TOTAL_POSITIVE_COUNT")]
		public string TotalPositiveCount
		{
			get { return _TotalPositiveCount; }
			set { _TotalPositiveCount = value; }
		}
		private string _TotalPositiveCount = "";

		[XmlElement("MEMBER_SINCE")]
		public string MemberSince
		{
			get { return _MemberSince; }
			set { _MemberSince = value; }
		}

		[XmlElement("LOCATION")]
		public string Location
		{
			get { return _Location; }
			set { _Location = value; }
		}
		private string _Location = "";

		[XmlElement("BID_RETRACTIONS")]
		public string BidRetractions
		{
			get { return _BidRetractions; }
			set { _BidRetractions = value; }
		}
		private string _BidRetractions = "";

		[XmlArray("RECENT_RATING")]
		public RecentRating[] RecentRating
		{
			get { return _RecentRating; }
			set { _RecentRating = value; }
		}
		/// <summary>
		/// The order PastMonth, Past6Months, Past12Months, AllTime matches the enum values 0 to 3,
		/// which CountFeedback uses as indexes.
		/// </summary>
		private RecentRating[] _RecentRating = {	new RecentRating(MemberCollection.RecentRatingPeriods.PastMonth),
														new RecentRating(MemberCollection.RecentRatingPeriods.Past6Months),
														new RecentRating(MemberCollection.RecentRatingPeriods.Past12Months),
														new RecentRating(MemberCollection.RecentRatingPeriods.AllTime)
												};


		[XmlIgnore]
		public FeedbackCollection Feedback
		{
			get { return _Feedback; }
			set { _Feedback = value; }
		}
		/// <summary>
		/// This initializer gives each new or deserialized member an empty collection, since
		/// Feedback is ignored by the serializer.
		/// </summary>
		private FeedbackCollection _Feedback = new FeedbackCollection();

		private string _UserID = "";

		[XmlIgnore()]
		public bool IsEmpty 
		{
			get { return _IsEmpty; }
			set { _IsEmpty = value; }
		}

		/// <summary>
		/// The counts are added onto the current values and are not reset here, so each count
		/// reflects every call made on this member.
		/// </summary>
		public void CountFeedback()
		{
			RecentRating ttl			= this.RecentRating[(int)MemberCollection.RecentRatingPeriods.AllTime];

			RecentRating pastMonth		= this.RecentRating[(int)MemberCollection.RecentRatingPeriods.PastMonth];
			RecentRating past6Months	= this.RecentRating[(int)MemberCollection.RecentRatingPeriods.Past6Months];
			RecentRating past12Months	= this.RecentRating[(int)MemberCollection.RecentRatingPeriods.Past12Months];

			bool past1monCheck = false;
			bool past6monCheck = false;
			bool past12monCheck = false;

			DateTime now = DateTime.Now;

			// The date selects the narrowest window that contains it, and the flags nest. With now
			// at June 15, an item dated May 20 counts in the past month, 6 months and 12 months.
			// One dated April 1 counts only in 6 and 12 months. A default DateTime, which an
			// unparsable date produces, counts only in the all-time total.
			foreach(FeedbackItem item in Feedback)
			{
				// Each bound is inclusive and is computed again from the same now for every item.
				if (item.Date.Ticks >= now.AddMonths(-1).Ticks)
				{
					past1monCheck = true;
					past6monCheck = true;
					past12monCheck = true;
				}
				else if (item.Date.Ticks >= now.AddMonths(-6).Ticks)
				{
					past1monCheck = false;
					past6monCheck = true;
					past12monCheck = true;
				}
				else if (item.Date.Ticks >= now.AddYears(-1).Ticks)
				{
					past1monCheck = false;
					past6monCheck = false;
					past12monCheck = true;
				}
				else
				{
					past1monCheck = false;
					past6monCheck = false;
					past12monCheck = false;
				}

				// A RatingType other than these three adds to no rating column, but the
				// buyer/seller switch below still counts the item.
				switch (item.RatingType)
				{
					case FeedbackCollection.RatingType.Negative:
						ttl.Negative = StringPlus1(ttl.Negative);
						if (past1monCheck) pastMonth.Negative = StringPlus1(pastMonth.Negative);
						if (past6monCheck) past6Months.Negative = StringPlus1(past6Months.Negative);
						if (past12monCheck) past12Months.Negative = StringPlus1(past12Months.Negative);
						break;
					case FeedbackCollection.RatingType.Neutral:
						ttl.Neutral = StringPlus1(ttl.Neutral);
						if (past1monCheck) pastMonth.Neutral = StringPlus1(pastMonth.Neutral);
						if (past6monCheck) past6Months.Neutral = StringPlus1(past6Months.Neutral);
						if (past12monCheck) past12Months.Neutral = StringPlus1(past12Months.Neutral);
						break;
					case FeedbackCollection.RatingType.Positive:
						ttl.Positive = StringPlus1(ttl.Positive);
						if (past1monCheck) pastMonth.Positive = StringPlus1(pastMonth.Positive);
						if (past6monCheck) past6Months.Positive = StringPlus1(past6Months.Positive);
						if (past12monCheck) past12Months.Positive = StringPlus1(past12Months.Positive);
						break;
				}

				switch (item.FromType)
				{
					case FeedbackCollection.FromType.Buyer:
						ttl.Buyers = StringPlus1(ttl.Buyers); 
						if (past1monCheck) pastMonth.Buyers = StringPlus1(pastMonth.Buyers);
						if (past6monCheck) past6Months.Buyers = StringPlus1(past6Months.Buyers);
						if (past12monCheck) past12Months.Buyers = StringPlus1(past12Months.Buyers);
						break;
					case FeedbackCollection.FromType.Seller:
						ttl.Sellers = StringPlus1(ttl.Sellers);
						if (past1monCheck) pastMonth.Sellers = StringPlus1(pastMonth.Sellers);
						if (past6monCheck) past6Months.Sellers = StringPlus1(past6Months.Sellers); 
						if (past12monCheck) past12Months.Sellers = StringPlus1(past12Months.Sellers); 
						break;
				}
			}
		}

		/// <summary>
		/// Empty text returns "0". Any other text is parsed as Int32 and incremented, so "4"
		/// becomes "5", and text that is not a number throws.
		/// </summary>
		private string StringPlus1(string input)
		{
			if (input.Equals(string.Empty)) 
			{ return "0"; }
            int Output = Convert.ToInt32(input);
			Output++;
			return Output.ToString();
		}
	}

	/// <summary>
	/// The parameterless constructor is used by the XML serializer and leaves Period at PastMonth.
	/// Every count starts as "0".
	/// </summary>
	public class RecentRating
	{
		private string _Buyers = "0";
		private string _Sellers = "0";
		private string _Positive = "0";
		private string _Neutral = "0";
		private string _Negative = "0";

		private MemberCollection.RecentRatingPeriods _Period = MemberCollection.RecentRatingPeriods.PastMonth;

		public RecentRating() {}

		public RecentRating(MemberCollection.RecentRatingPeriods inPeriod)
		{
			_Period = inPeriod;
		}

		[XmlElement("PERIOD", typeof(MemberCollection.RecentRatingPeriods))]
		public MemberCollection.RecentRatingPeriods Period
		{
			get { return _Period; }
			set { _Period = value; }
		}

		[XmlElement("BUYERS")]
		public string Buyers
		{
			get { return _Buyers; }
			set { _Buyers = value;}
		}

		[XmlElement("SELLERS")]
		public string Sellers
		{
			get { return _Sellers; }
			set { _Sellers = value;}
		}


		[XmlElement("POSITIVE")]
		public string Positive
		{
			get { return _Positive; }
			set { _Positive = value;}
		}

		[XmlElement("NEUTRAL")]
		public string Neutral
		{
			get { return _Neutral; }
			set { _Neutral = value;}
		}


		[XmlElement("NEGATIVE")]
		public string Negative
		{
			get { return _Negative; }
			set { _Negative = value;}
		}

	}
}
