/*
 * Runs NHibernate queries in the background and returns a BackgroundQueryResult. A query can come
 * from QueryOver modifiers, from modifiers plus projected columns giving object[] rows, or from
 * any function that yields entities. Shutdown stops the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using NHibernate;

namespace IxleLia.Query
{
   public interface IBackgroundQueryManager
   {
      BackgroundQueryResult<TEntity> BeginQuery<TEntity>(IEnumerable<Action<IQueryOver<TEntity, TEntity>>> queryModifiers)
        where TEntity : class;
      BackgroundQueryResult<object[]> BeginQuery<TEntity>(IEnumerable<Action<IQueryOver<TEntity, TEntity>>> queryModifiers, params Expression<Func<TEntity, object>>[] columns)
        where TEntity : class;

      BackgroundQueryResult<TEntity> BeginQuery<TEntity>(Func<IEnumerable<TEntity>> queryFunc)
        where TEntity : class;

      void Shutdown();
   }
}
