/*
 * Wraps a DateTime so it sorts by date through both comparison interfaces and prints as
 * day-month-two-digit-year. The untyped CompareTo casts its argument, so anything that is not a
 * DateItem throws.
 */
using System;

namespace Manina.Windows.Forms
{
    public class DateItem : IComparable, IComparable<DateItem>
    {
        private DateTime date;

        public DateItem(DateTime date)
        {
            this.date = date;
        }

        public override string ToString()
        {
            return date.ToString("dd-MM-yy");
        }

        public int CompareTo(object obj)
        {
            return date.CompareTo(((DateItem)obj).date);
        }

        public int CompareTo(DateItem other)
        {
            return date.CompareTo(other.date);
        }
    }
}
