/*
 * Sorts ListView items by the text of one subitem column, compared as strings, so "10" sorts
 * before "9". Setting SortColumn to the column already in use flips the direction, while a new
 * column keeps the current direction.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace eBayFeedbackViewer
{
	public class ListViewSorter: IComparer
	{
		#region Variables
		private int _ColumnNumber = 0;
		public int SortColumn
		{
			get { return _ColumnNumber; }
			set 
			{
				if (_ColumnNumber == value) 
				{
					_Direction = (_Direction == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
				}
				else 
				{
					_ColumnNumber = value;
				}
			}
		}
		private SortOrder _Direction = SortOrder.Ascending;
		public SortOrder SortOrder
		{
			get { return _Direction; }
			set { _Direction = value; }
		}
		#endregion

		#region Methods

		public int Compare(object x,object y)
		{
			ListViewItem itemx=(ListViewItem)x;
			ListViewItem itemy=(ListViewItem)y;

			switch ( _Direction )
			{
				case	SortOrder.Ascending:
					// For Descending the operands are swapped, not the result negated.
					return	itemx.SubItems[_ColumnNumber].Text.CompareTo(itemy.SubItems[_ColumnNumber].Text);
				case	SortOrder.Descending:
					return	itemy.SubItems[_ColumnNumber].Text.CompareTo(itemx.SubItems[_ColumnNumber].Text);
				default:
					return	0;
			}
		}
		#endregion
	}
}
