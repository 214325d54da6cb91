/*
 * Turns a calendar property value into one string: a string stays as it is, a string array gives
 * its first element, and null or an empty array gives an empty string. Any other type throws
 * InvalidOperationException.
 */
using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
	//appointmentPropValue as retrieved by OpenNETCF calendar is either a string or a string array
	static internal class ObjectX
	{
		public static string ToStringFromStringOrStringArray(object value)
		{
			string stringValue = null;
			if (value != null)
			{
				var objType = value.GetType();
				if (objType.Equals(typeof(string)))
				{
					stringValue = value.ToString();
				}
				else if (objType.Equals(typeof(string[])))
				{
                    string[] stringArrayValue = (string[])value;
					if (stringArrayValue != null && stringArrayValue.Length > 0)
					{
						stringValue = stringArrayValue[0];
					}
					else
					{
						stringValue = string.Empty;
					}
				}
				else
				{
					throw new InvalidOperationException("ToStringFromStringOrStringArray called with wrong Type");
				}
			}
			else
			{
				stringValue = string.Empty;
			}
			return stringValue;
		}
	}
}
