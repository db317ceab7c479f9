using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace NeoBootstrapperApp.Util
{
    /// <summary>
    /// Calls the handlers registered for a property of the source whenever the source raises
    /// PropertyChanged for that property.
    /// </summary>
    public class PropertyObserver<T> where T : class, INotifyPropertyChanged
    {
        private readonly T m_Source;
        private readonly Dictionary<string, Action<T>> m_Handlers = new Dictionary<string, Action<T>>();

        public PropertyObserver(T source)
        {
            m_Source = source;
            m_Source.PropertyChanged += OnSourcePropertyChanged;
        }

        public PropertyObserver<T> RegisterHandler(Expression<Func<T, object>> expression, Action<T> handler)
        {
            m_Handlers[GetPropertyName(expression)] = handler;
            return this;
        }

        private static string GetPropertyName(Expression<Func<T, object>> expression)
        {
            // A value type property comes wrapped in a conversion to object.
            var body = expression.Body is UnaryExpression ? ((UnaryExpression)expression.Body).Operand : expression.Body;
            return ((MemberExpression)body).Member.Name;
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Action<T> handler;
            if (m_Handlers.TryGetValue(e.PropertyName, out handler))
                handler(m_Source);
        }
    }
}
