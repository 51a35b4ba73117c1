using System;
using System.Collections;

namespace DA
{
    /// <summary>
    /// Manage obect pool for SQLDBOperator.
    /// </summary>
    public class SqlConnectionPool
    {
        #region Assembly var

        private int scatterConnects = 0;
        //Connection Pooling Manager Instance
        static SqlConnectionPool poolManager;

        #endregion

        #region 构造初始化函数

        /// <summary>
        /// Defined as private, forbiden the default constructor
        /// </summary>
        private SqlConnectionPool()
        : this(DBOperatorFactory.GetDbOperator().GetType())
        { }

        public SqlConnectionPool(Type objectType)
        {
            this.ObjectType = objectType;
            this.scatterConnects = AppConfig.PooledConnectionCount;
            // The constructor registers itself as the shared instance, so constructing a pool
            // directly replaces the one getPoolManager returns.
            poolManager = this;
        }

        #endregion

        #region Init Config

        /// <summary>
        /// Fills the pool with the configured number of objects
        /// </summary>
        private void Init()
        {
            FillPool(scatterConnects);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reset the pool, remove all of the objects and refill it.
        /// </summary>
        public void Reset()
        {
            // The first access to Queue already triggers Init, so on a fresh pool, Reset fills the
            // queue twice.
            Queue.Clear();
            Quantity = 0;
            Init();
        }

        /// <summary>
        /// Return a static default instance.
        /// </summary>
        /// <returns></returns>
        public static SqlConnectionPool getPoolManager()
        {
            if (poolManager == null)
                new SqlConnectionPool();
            return poolManager;
        }

        /// <summary>
        /// Count of objects in queue
        /// </summary>
        public Int32 Count
        {
            get { return Queue.Count; }
        }

        /// <summary>
        /// Retrieves the DBOperator object from the queue
        /// </summary>
        public DBOperator dequeue()
        {
            SqlDBOperator obj = null;

            if (Queue.Count > 0)
            {
                obj = (SqlDBOperator)Queue.Dequeue();
                Quantity--;
            }
            else
            {
                // When the queue is empty a new operator is created and Quantity is not changed,
                // so the count tracks only queued items.
                obj = (SqlDBOperator)(Activator.CreateInstance(ObjectType));
            }
            // Setting ConnectionString is only allowed while the connection is closed; queued
            // operators were closed before they were enqueued.
            obj.Connection.ConnectionString = AppConfig.DBConnectionString;
            obj.Open();
            // Marks the operator so a later Close keeps its connection open.
            obj.Pooled = true;
            return obj;
        }

        /// <summary>
        /// Returns the DBOperator object to the queue
        /// </summary>
        public DBOperator enqueue(DBOperator objRet)
        {
            if (!objRet.InTransaction)
            {
                // Close disposes the command and adapter, so an operator taken from the queue
                // again reuses disposed objects. Pooled is turned off so that Close really closes
                // the connection, which dequeue needs before it sets the connection string.
                objRet.Pooled = false;
                objRet.Close();

                //Make sure the queue doesn't overflow
                if (Quantity >= AppConfig.PooledConnectionCount)
                {
                    ((SqlDBOperator)objRet).Connection.Dispose();
                    objRet = null;
                }
                else
                {
                    Queue.Enqueue(objRet);
                    Quantity++;
                }
            }
            else
            {
                // 事务未完成之前的DBOperator无法归还到缓冲池，只能销毁
                // 这里不抛出异常，而是自动提交事务
                objRet.CommitTrans();
                ((SqlDBOperator)objRet).Connection.Dispose();
                objRet = null;
            }
            return objRet;
        }

        #endregion

        #region Queue Items

        //Connectoin Queue
        private void FillPool(Int32 nItems)
        {
            //Fill the queue up to specified number of items or to the max
            for (int i = 0; i < nItems; i++)
            {
                AddOrGetObject();
            }
        }

        private DBOperator AddOrGetObject()
        {
            // Throws once the count is reached, so Init fills at most PooledConnectionCount items.
            if (Quantity < PooledConnectionCount)
            {
                SqlDBOperator obj = (SqlDBOperator)(Activator.CreateInstance(ObjectType));
                obj.Connection.ConnectionString = AppConfig.DBConnectionString;
                obj.Open();
                // Pooled is off for the Close call that follows, so the connection is really
                // closed before queuing; each queued operator holds a closed connection.
                obj.Close();
                obj.Pooled = false;
                Queue.Enqueue(obj);
                Quantity++;
                return obj;
            }
            else
            {
                throw new Exception("The number of connections in queue was queried exhaustedly !");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Max pooled connection count from the configuration
        /// </summary>
        private Int32 PooledConnectionCount
        {
            get { return AppConfig.PooledConnectionCount; }
        }

        /// <summary>
        /// Count of current connection quantity.
        /// </summary>
        private Int32 Quantity
        {
            get { return CurrentConnects; }
            set { CurrentConnects = value; }
        }
        private Int32 CurrentConnects = 0;

        /// <summary>
        /// Pooled connections.
        /// </summary>
        Queue Queue
        {
            get
            {
                // The queue is created lazily, and its first access fills it via Init.
                if (queuStack == null)
                {
                    queuStack = new Queue();
                    Init();
                }
                return queuStack;
            }
        }
        private Queue queuStack;

        Type ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }
        private Type _objectType;


        #endregion
    }
}
