/*
 * Identifies a state machine instance so it can serve as a dictionary key. DataInstanceId<T> wraps
 * one value and passes ToString, GetHashCode and Equals through to it, so two separately built ids
 * holding equal values find the same pool entry.
 */
using System;

namespace GalsaNia.StateChart.Engine
{
	#region InstanceId

	/// <summary>
	/// 一个状态机实例的标识，可以是字符串，也可以是数值等
	/// </summary>
	public abstract class InstanceId
	{
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
	#endregion

	#region DataInstanceId
	public class DataInstanceId<T>: InstanceId, IComparable<T>
	{
		#region Data
		private T data;
		#endregion

		#region Construction

		public DataInstanceId(T id)
		{
			data = id;
		}

		public DataInstanceId(DataInstanceId<T> obj)
		{
			data = obj.data;
		}

		#endregion

		#region ToString

		public override string ToString()
		{
			return data.ToString();
		}
		#endregion

		#region GetHashCode

		public override int GetHashCode()
		{
			return data.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			DataInstanceId<T> other = obj as DataInstanceId<T>;
			// Only another DataInstanceId of the same T can be equal. The two-argument Equals here
			// is the static object.Equals, which treats two nulls as equal and does not throw on a
			// null data.
			return other != null && Equals(data, other.data);
		}
		#endregion

		#region IComparable<T> Members

		public int CompareTo(T other)
		{
			throw new Exception("The method or operation is not implemented.");
		} // CompareTo

		#endregion
	} // DataInstanceId<T>
	#endregion
}
