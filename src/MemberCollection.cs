using System;
using System.Collections;
using System.Xml.Serialization;

namespace eBayFeedbackViewer
{
	/// <summary>
    /// A member collection is simple just an array list that contains
    /// member info (MemberItem). Unlike an array list, this collection
    /// controls duplication. 
	/// </summary>
	[Serializable()]
	[XmlInclude(typeof(MemberItem)), 
	XmlInclude(typeof(RecentRating))]
	public class MemberCollection : ArrayList
	{
		public enum RecentRatingPeriods
		{
			PastMonth,
			Past6Months,
			Past12Months,
			AllTime
		};

		public MemberCollection()
		{
		}

		public MemberItem this[int index]
		{
			get { return (MemberItem)base[index];}
			set { base[index] = value; }
		}

		/// <summary>
		/// The setter replaces a member with a matching UserID. It does nothing when no member
		/// matches.
		/// </summary>
		public MemberItem this[string UserID]
		{
			get
			{
				for (int i = 0; i < base.Count; i++)
				{
					MemberItem item = (MemberItem)base[i];
					if (item.UserID.Equals(UserID))
					{ return item; }
				}

				return null;
			}
			set
			{
				for (int i = 0; i < base.Count; i++)
				{
					MemberItem item = (MemberItem)base[i];
					if (item.UserID.Equals(UserID))
					{
						base[i] = value;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Keeps at most one entry per UserID and puts the newest entry at index 0. An existing
		/// copy is removed before the insert.
		/// </summary>
		public void Add(MemberItem Item)
		{
			//Removes Duplicate Entries
			for (int i = 0; i < Count; i++)
			{
				MemberItem item = this[i];
				if (item.UserID.Equals(Item.UserID))
				{
					this.RemoveAt(i);
					break;
				}
			}
			
			//Always make sure its on top
			base.Insert(0, Item);
		}
	}
}
