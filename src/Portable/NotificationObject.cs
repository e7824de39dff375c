/*
 * Base class that raises PropertyChanged either by name or from a lambda such as () => Title,
 * whose member-access body yields the name Title.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Portable
{
	public class NotificationObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged<T>(Expression<Func<T>> expression)
		{
			if (expression.Body.NodeType != ExpressionType.MemberAccess)
			{
				return;
			}

			var memberAccessor = expression.Body as MemberExpression;
			if (memberAccessor == null)
			{
				return;
			}

			var name = memberAccessor.Member.Name;
			RaisePropertyChanged(name);
		}

		protected void RaisePropertyChanged(string name)
		{
			// Copied to a local so that an unsubscribe between the check and the call cannot leave
			// a null handler.
			var propertyChangedHandler = this.PropertyChanged;
			if (propertyChangedHandler != null)
			{
				propertyChangedHandler(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
