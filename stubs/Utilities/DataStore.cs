// Stand-in for the agent's data store: an NHibernate session over a SQLite file, mapped by the Fluent maps
// of the owner type's assembly. A new file gets its schema from the maps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Driver;
using NHibernate.Tool.hbm2ddl;

namespace Torritix.SupportAssist.Client.DataStore
{
    public interface IRepository<TEntity>
    {
        IEnumerable<TEntity> Read();
        void Create(TEntity entity);
        void Create(IEnumerable<TEntity> entities);
        void Delete(TEntity entity);
        void Delete(IEnumerable<TEntity> entities);
    }

    public interface IUnitOfWork<TOwner>
    {
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
        void RunSqlQuery(string sql);
        IList<object> ReadSqlQuery(string sql);
        IRepository<TEntity> Repository<TEntity>();
    }

    /// <summary>NHibernate driver for Microsoft.Data.Sqlite (named parameters with "@").</summary>
    public class MicrosoftDataSqliteDriver : ReflectionBasedDriver
    {
        public MicrosoftDataSqliteDriver()
            : base("Microsoft.Data.Sqlite", "Microsoft.Data.Sqlite", "Microsoft.Data.Sqlite.SqliteConnection", "Microsoft.Data.Sqlite.SqliteCommand") { }

        public override bool UseNamedPrefixInSql => true;
        public override bool UseNamedPrefixInParameter => true;
        public override string NamedPrefix => "@";
        public override bool SupportsMultipleOpenReaders => false;
    }

    /// <summary>One session per unit of work; a transaction is held by one thread at a time.</summary>
    public class UnitOfWork<TOwner> : IUnitOfWork<TOwner>
    {
        private static readonly Dictionary<string, ISessionFactory> Factories = new();
        private readonly object _gate = new();
        private readonly ISession _session;
        private ITransaction _transaction;

        public UnitOfWork(string dbFilePath, bool readOnly)
        {
            string path = Path.GetFullPath(dbFilePath);
            ISessionFactory factory;
            lock (Factories)
            {
                if (!Factories.TryGetValue(path, out factory))
                {
                    bool isNew = !File.Exists(path);
                    factory = Fluently.Configure()
                        .Database(SQLiteConfiguration.Standard.ConnectionString($"Data Source={path}").Driver<MicrosoftDataSqliteDriver>())
                        .Mappings(m => m.FluentMappings.AddFromAssembly(typeof(TOwner).Assembly))
                        .ExposeConfiguration(c =>
                        {
                            c.SetProperty("hbm2ddl.keywords", "none");
                            if (isNew)
                                new SchemaExport(c).Create(false, true);
                        })
                        .BuildSessionFactory();
                    Factories[path] = factory;
                }
            }
            _session = factory.OpenSession();
        }

        public void BeginTransaction()
        {
            Monitor.Enter(_gate);
            _transaction = _session.BeginTransaction();
        }

        public void CommitTransaction()
        {
            try
            {
                _transaction?.Commit();
            }
            finally
            {
                Release();
            }
        }

        public void RollbackTransaction()
        {
            try
            {
                if (_transaction?.IsActive == true)
                    _transaction.Rollback();
                _session.Clear();
            }
            finally
            {
                Release();
            }
        }

        private void Release()
        {
            _transaction?.Dispose();
            _transaction = null;
            if (Monitor.IsEntered(_gate))
                Monitor.Exit(_gate);
        }

        public void RunSqlQuery(string sql) => _session.CreateSQLQuery(sql).ExecuteUpdate();

        public IList<object> ReadSqlQuery(string sql) => _session.CreateSQLQuery(sql).List<object>();

        public IRepository<TEntity> Repository<TEntity>() => new Repository<TEntity>(_session);
    }

    public class Repository<TEntity> : IRepository<TEntity>
    {
        private readonly ISession _session;

        public Repository(ISession session) { _session = session; }

        public IEnumerable<TEntity> Read() => _session.Query<TEntity>().ToList();

        public void Create(TEntity entity) => _session.Save(entity);

        public void Create(IEnumerable<TEntity> entities)
        {
            foreach (var entity in entities.ToList())
                _session.Save(entity);
        }

        public void Delete(TEntity entity) => _session.Delete(entity);

        public void Delete(IEnumerable<TEntity> entities)
        {
            foreach (var entity in entities.ToList())
                _session.Delete(entity);
        }
    }
}

namespace Torritix.SupportAssist.Client.AutoObjectMapper
{
    public static class ObjectMapperExtensions
    {
        /// <summary>Copies every readable property of the source to the writable target property of the same name and type.</summary>
        public static void CopyTo<TSource, TTarget>(this TSource source, TTarget target)
        {
            foreach (PropertyInfo from in typeof(TSource).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead))
            {
                PropertyInfo to = typeof(TTarget).GetProperty(from.Name, BindingFlags.Public | BindingFlags.Instance);
                if (to != null && to.CanWrite && to.SetMethod.IsPublic && to.PropertyType == from.PropertyType)
                    to.SetValue(target, from.GetValue(source));
            }
        }
    }
}
