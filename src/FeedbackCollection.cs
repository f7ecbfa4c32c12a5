namespace eBayFeedbackViewer
{
	using System;
	using System.Collections;
	using System.Xml.Serialization;

	/// <summary>
	/// XmlSerializer needs to know the element type, because the base ArrayList holds plain
	/// objects.
	/// </summary>
	[XmlInclude(typeof(FeedbackItem))]
	public class FeedbackCollection : System.Collections.ArrayList
	{
		#region enum

        public enum ActionType
        {
            Left,
            Received
        }

		public enum RatingType		//type of feedback
		{
			Positive,
			Neutral,
			Negative
		}

		public enum CollectionStatus
		{
			Pending,
			Ready,
			Loading
		}

		public enum FromType
		{
			Buyer,
			Seller
		}
		#endregion

		private CollectionStatus						_Status							= CollectionStatus.Pending;	

		#region constructor
		public FeedbackCollection()
		{
		}
		#endregion


		#region properties
		/// <summary>
		/// The status is runtime state only, so a deserialized collection starts as Pending and is
		/// not sorted until Ready is set.
		/// </summary>
		[XmlIgnoreAttribute]
		public CollectionStatus Status
		{
			get
			{
				return _Status;
			}
			set
			{
				// Sorting happens before the status changes, so a reader that sees Ready always
				// gets the list in CompareTo order, which puts the newest date first. Setting
				// Ready again sorts again, and the other states leave the order as it is.
				if(value == CollectionStatus.Ready)
				{
					this.Sort();
				}
				_Status = value;
			}
		}
		#endregion

		#region public
		/// <summary>
		/// return list of items that match with date range
		/// </summary>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		/// <returns>filtered list</returns>
		public FeedbackCollection FilterList(DateTime startDate, DateTime endDate)
		{
			// fliter the current list
			return GetByFilter(this,startDate,endDate);
		}

		/// <summary>
		/// return list of items that match with ratingType
		/// </summary>
		/// <param name="ratingType"></param>
		/// <returns>filtered list</returns>
		public FeedbackCollection FilterList(FeedbackCollection.RatingType ratingType)
		{
			return GetByFilter(this,ratingType);
		}

		/// <summary>
		/// return list of items that match with start and end date and ratingType
		/// </summary>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		/// <param name="ratingType"></param>
		/// <returns>Filtered list</returns>
		public FeedbackCollection FilterList(DateTime startDate,DateTime endDate, FeedbackCollection.RatingType ratingType)
		{
			// Rating is filtered first and the date range is applied to that smaller result. Both
			// filters keep the source order, so the output stays sorted if the source was.
			FeedbackCollection result = GetByFilter(this,ratingType);
			return GetByFilter(result,startDate,endDate);
		}

		/// <summary>
		/// return list of items that match with fromType
		/// </summary>
		/// <param name="fromType">FromType</param>
		/// <returns>filtered list</returns>
		public FeedbackCollection FilterList(FeedbackCollection.FromType fromType)
		{
			return GetByFilter(this,fromType);
		}

		/// <summary>
		///return list of items that match with start and end date and fromType
		/// </summary>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		/// <param name="fromType">FromType</param>
		/// <returns>filtered list</returns>
		public FeedbackCollection FilterList(DateTime startDate,DateTime endDate,FeedbackCollection.FromType fromType)
		{
			FeedbackCollection result = GetByFilter(this,fromType);
			return GetByFilter(result,startDate,endDate);
		}
		#endregion

		#region override
        /// <summary>
        /// アイテム
        /// </summary>
        public new FeedbackItem this[ int index ]
		{
			get
			{
				// The cast throws InvalidCastException if something other than a FeedbackItem was
				// stored through the base ArrayList.
				return (FeedbackItem)(base[index]);
			}
			set
			{
				base[index] = value;
			}
		}

		/// <summary>
		/// FeedbackItemの追加
		/// </summary>
		/// <param name="Item"></param>
		/// <returns></returns>
		public int Add(FeedbackItem Item) 
		{
			// This typed overload hides nothing, so base.Add(object) can still be called with any
			// type.
			return base.Add(Item);
		}


		#endregion

		#region utility
		/// <summary>
		/// return list of items that match with ratingType
		/// </summary>
		/// <param name="source"></param>
		/// <param name="ratingType"></param>
		/// <returns>filtered list</returns>
		private FeedbackCollection GetByFilter(FeedbackCollection source, FeedbackCollection.RatingType ratingType)
		{
			// Each filter builds a new collection that shares the item references with the source
			// and is left in Pending status. An empty source gives an empty result.
			FeedbackCollection result = new FeedbackCollection();
			foreach(FeedbackItem item in source)
			{
				if(item.RatingType == ratingType)
					result.Add(item);
			}
			return result;
		}

		/// <summary>
		/// return list of items that match with date range
		/// </summary>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		/// <returns>filtered list</returns>
		private FeedbackCollection GetByFilter(FeedbackCollection source,DateTime startDate, DateTime endDate)
		{
			FeedbackCollection result = new FeedbackCollection();
			foreach(FeedbackItem item in source)
			{
				// Both bounds are inclusive and compared on raw ticks, so DateTime.Kind is
				// ignored. An endDate at midnight leaves out items later that same day, and a
				// start after the end returns an empty list.
				if(item.Date.Ticks >= startDate.Ticks)
					if(item.Date.Ticks <= endDate.Ticks)
						result.Add(item);	
			}
			return result;
		}

		/// <summary>
		/// return list of items that match with fromType
		/// </summary>
		/// <param name="source">FromType</param>
		/// <param name="fromType"></param>
		/// <returns></returns>
		private FeedbackCollection GetByFilter(FeedbackCollection source, FeedbackCollection.FromType fromType)
		{
			FeedbackCollection result = new FeedbackCollection();
			foreach(FeedbackItem item in source)
			{
				if(item.FromType == fromType)
					result.Add(item);
			}
			return result;
		}
		#endregion
	}
}
