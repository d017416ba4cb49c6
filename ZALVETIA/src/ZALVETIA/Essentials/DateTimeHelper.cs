/*
 * Formats a DateTime as year-month-day hour:minute:second by hand, padding each field after the
 * year to two digits. It appends Z only for UTC values. The obsolete method just forwards to it.
 */
using System;
using System.Text;

namespace ZALVETIA.Essentials
{
  public static class DateTimeHelper
  {
    [Obsolete("Use ToSortableStringFast instead. It takes UTC into account by appending Z.")]
    public static string ToSortableUtcStringFast(this DateTime dateTime)
    {
      return ToSortableStringFast(dateTime);
    }
    
    public static string ToSortableStringFast(this DateTime dateTime)
    {
      StringBuilder sb = new StringBuilder();

      // The year is written without padding, so year 5 prints as "5".
      sb.Append(dateTime.Year).Append('-');
      
      // Each two-digit field gets a leading zero when below 10, so month 3 becomes "03".
      if (dateTime.Month < 10)
      {
        sb.Append('0');
      }
      sb.Append(dateTime.Month).Append('-');

      if (dateTime.Day < 10)
      {
        sb.Append('0');
      }
      sb.Append(dateTime.Day).Append(' ');

      if (dateTime.Hour < 10)
      {
        sb.Append('0');
      }
      sb.Append(dateTime.Hour).Append(':');

      if (dateTime.Minute < 10)
      {
        sb.Append('0');
      }
      sb.Append(dateTime.Minute).Append(':');

      if (dateTime.Second < 10)
      {
        sb.Append('0');
      }
      sb.Append(dateTime.Second);

      // Local and Unspecified values get no suffix, so their output carries no zone information.
      if (dateTime.Kind == DateTimeKind.Utc)
      {
        sb.Append('Z');
      }

      return sb.ToString();
    }
  }
}
