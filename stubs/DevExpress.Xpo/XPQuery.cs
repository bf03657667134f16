// Stand-in for DevExpress XPO's LINQ source XPQuery<T> (DevExpress.Xpo, which no registry
// serves): when a query runs, the stored T objects are loaded into the session and the LINQ
// expression is run over them with LINQ to Objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DevExpress.Xpo
{
    /// <summary>A query source that can hand over its objects.</summary>
    internal interface IXPQuerySource
    {
        IQueryable Load();
    }

    /// <summary>The stored, not deleted objects of class T (and its subclasses) in a session.</summary>
    public class XPQuery<T> : IOrderedQueryable<T>, IXPQuerySource
    {
        private readonly Session session;

        public XPQuery(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            this.session = session;
            Expression = Expression.Constant(this);
            Provider = new XPQueryProvider();
        }

        public Session Session => session;

        public Type ElementType => typeof(T);

        public Expression Expression { get; private set; }

        public IQueryProvider Provider { get; private set; }

        public IEnumerator<T> GetEnumerator() => session.Query<T>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        IQueryable IXPQuerySource.Load() => session.Query<T>().AsQueryable();
    }

    /// <summary>Builds queries over XPQuery sources and runs them when they are enumerated or executed.</summary>
    internal sealed class XPQueryProvider : IQueryProvider
    {
        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new XPQueryPart<TElement>(this, expression);

        public IQueryable CreateQuery(Expression expression)
        {
            Type element = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(XPQueryPart<>).MakeGenericType(element), this, expression);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            IQueryProvider linq;
            Expression bound = Bind(expression, out linq);
            return linq.Execute<TResult>(bound);
        }

        public object Execute(Expression expression)
        {
            IQueryProvider linq;
            Expression bound = Bind(expression, out linq);
            return linq.Execute(bound);
        }

        /// <summary>The expression with each XPQuery replaced by its loaded objects, and a LINQ to Objects provider.</summary>
        internal static Expression Bind(Expression expression, out IQueryProvider linq)
        {
            SourceBinder binder = new SourceBinder();
            Expression bound = binder.Visit(expression);
            linq = binder.Linq ?? new EnumerableQuery<object>(new object[0]);
            return bound;
        }

        private sealed class SourceBinder : ExpressionVisitor
        {
            public IQueryProvider Linq;

            protected override Expression VisitConstant(ConstantExpression node)
            {
                IXPQuerySource source = node.Value as IXPQuerySource;
                if (source == null)
                {
                    return node;
                }
                IQueryable objects = source.Load();
                Linq = Linq ?? objects.Provider;
                return Expression.Constant(objects, typeof(IQueryable<>).MakeGenericType(objects.ElementType));
            }
        }
    }

    /// <summary>A query built on an XPQuery (Where, OrderBy ...), run when enumerated.</summary>
    internal sealed class XPQueryPart<TElement> : IOrderedQueryable<TElement>
    {
        public XPQueryPart(XPQueryProvider provider, Expression expression)
        {
            Provider = provider;
            Expression = expression;
        }

        public Type ElementType => typeof(TElement);

        public Expression Expression { get; private set; }

        public IQueryProvider Provider { get; private set; }

        public IEnumerator<TElement> GetEnumerator()
        {
            IQueryProvider linq;
            Expression bound = XPQueryProvider.Bind(Expression, out linq);
            return linq.CreateQuery<TElement>(bound).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
