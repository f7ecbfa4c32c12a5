/*
 * Holds one feedback entry as plain properties that XmlSerializer reads and writes under fixed
 * upper-case element names. FeedbackCollection filters these items by RatingType, FromType and
 * Date. When that collection's Status is set to Ready, it sorts them through CompareTo here,
 * newest first.
 */
namespace eBayFeedbackViewer
{
	using System;
	using System.Xml.Serialization;

	public class FeedbackItem : IComparable
	{
		#region property

		#region Comment(status feedback)
		/// <summary>
		/// The attribute, not the property name, fixes the XML element name, so changing it stops
		/// matching XML written under the old name.
		/// </summary>
		[XmlElementAttribute("COMMENT")]
        public String Comment
		{
			get
			{
				return _Comment;
			}
			set
			{
				_Comment = value;
			}
		}
		#endregion

		#region Reply
		[XmlElementAttribute("REPLY")]
        public String Reply
		{
			get
			{
				return _Reply;
			}
			set
			{
				_Reply = value;
			}
		}
		#endregion
		#region where the feedback came from
		[XmlElementAttribute("FROM_TYPE")]
        public FeedbackCollection.FromType FromType
		{
			get
			{
				return _FromType;
			}
			set
			{
				_FromType = value;
			}
		}
		#endregion

		#region the type of action that took place
		[System.Xml.Serialization.XmlElementAttribute("ACTION_TYPE")]
        public FeedbackCollection.ActionType ActionType
		{
			get
			{
				return _ActionType;
			}
			set
			{
				_ActionType = value;
			}
		}
		#endregion

		#region the type of feedback
		[System.Xml.Serialization.XmlElementAttribute("RATING_TYPE")]
        public FeedbackCollection.RatingType RatingType
		{
			get
			{
				return _RatingType;
			}
			set
			{
				_RatingType = value;
			}
		}
		#endregion

		#region the feedback source`sMenberID
		[System.Xml.Serialization.XmlElementAttribute("MEMBER_ID")]
        public String MemberID
		{
			get
			{
				return _MemberID;
			}
			set
			{
				_MemberID = value;
			}
		}
		#endregion

		#region date of the feedback
		/// <summary>
		/// Date drives both the sort order and FeedbackCollection's date-range filter, which keeps
		/// items whose Ticks fall inclusively between start and end.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("DATE")]
        public DateTime Date
		{
			get
			{
				return _Date;
			}
			set
			{
				_Date = value;
			}
		}
		#endregion		

		#region number of the item
		[System.Xml.Serialization.XmlElementAttribute("ITEM_NUMBER")]
        public String ItemNumber
		{
			get
			{
				return _ItemNumber;
			}
			set
			{
				_ItemNumber = value;
			}
		}
		#endregion
		#endregion

		#region member variable

        /// <summary>
        /// Strings default to empty rather than null; _MemberID has no initializer, so it stays
        /// null until set.
        /// </summary>
        private string							_Comment = "" ;
        private string							_Reply = "" ;
        private FeedbackCollection.FromType		_FromType=FeedbackCollection.FromType.Buyer;
		private FeedbackCollection.ActionType	_ActionType=FeedbackCollection.ActionType.Received;
		private FeedbackCollection.RatingType	_RatingType=FeedbackCollection.RatingType.Neutral;
        private string							_ItemNumber = "";
        private string							_MemberID;
        private DateTime						_Date;
		#endregion

		#region constructor
		public FeedbackItem()
		{
		}
		#endregion

		#region IComparable
		/// <summary>
		/// The comparison is reversed: the other item's date is compared to this one, so an item
		/// with a later Date returns negative and sorts first.
		/// </summary>
		public int CompareTo(object obj) 
		{
			if(obj is FeedbackItem)
			{
				FeedbackItem otherItem = (FeedbackItem)obj;
				return otherItem.Date.CompareTo(this.Date);
			}
			// Null or any non-FeedbackItem compares as equal rather than throwing.
			return 0;
		}
		#endregion
	}
}
