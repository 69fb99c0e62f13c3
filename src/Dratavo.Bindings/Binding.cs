/*
 * Copies a source property's value into a target property at once, then again each time the source
 * raises PropertyChanged with that property's name. Bind only captures target, source and source
 * expression, and To does the work. The first copy runs on the calling thread. Later copies go to
 * the BindingManager's default dispatcher when one is set.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Dratavo.Bindings
{
	public static class BindingExtensions
	{
		public static Binding<TTarget, TSource, TValue> Bind<TTarget, TSource, TValue>(this TTarget target, TSource source, Expression<Func<TSource, TValue>> sourceProperty) where TSource : INotifyPropertyChanged
		{
			return new Binding<TTarget, TSource, TValue> { Target = target, Source = source, SourceProperty = sourceProperty };
		}
	}

	public class Binding<TTarget, TSource, TValue> where TSource : INotifyPropertyChanged
	{
		internal TTarget Target;
		internal TSource Source;
		internal Expression<Func<TSource, TValue>> SourceProperty;

		public void To(Expression<Func<TTarget, TValue>> targetProperty)
		{
			var getValue = SourceProperty.Compile();
			// Both lambdas must be plain member accesses such as o => o.Name, or these casts
			// throw.
			var sourceName = ((MemberExpression)SourceProperty.Body).Member.Name;
			var targetInfo = (PropertyInfo)((MemberExpression)targetProperty.Body).Member;
			targetInfo.SetValue(Target, getValue(Source), null);
			Source.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName != sourceName)
					return;
				// The value is read on the thread that raised the event; only the setter is
				// dispatched.
				var value = getValue(Source);
				Action update = () => targetInfo.SetValue(Target, value, null);
				var dispatcher = BindingManager.Instance.DefaultBindingDispatcher;
				if (dispatcher != null)
					dispatcher.BeginInvoke(update);
				else
					update();
			};
		}
	}
}
