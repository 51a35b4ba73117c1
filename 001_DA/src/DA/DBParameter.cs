/*
 * Plain mutable holder for one stored-procedure parameter: name, value, type, direction and size.
 * Arrays of these are passed to the Sto* methods. Nothing is validated, so until a setter runs,
 * each enum property holds its zero value, the value and name are null and the size is 0.
 */
namespace DA
{
    /// <summary>
    ///DBParameter用于对ADO.Net进一步抽象后的数据库参数.
    /// </summary>
    public class DBParameter
    {
        private DBParameterType dbParamType;
        private DBParameterDirection dbParamDirection;
        private object dbParamValue;
        private string dbParamName;
        private int dbParamSize;

        public DBParameterType DBParamType
        {
            get { return dbParamType;}
            set { dbParamType=value;}
        }

        public DBParameterDirection DBParamDirection
        {
            get { return dbParamDirection;}
            set { dbParamDirection=value;}
        }

        public object DBParamValue
        {
            get { return dbParamValue;}
            set { dbParamValue=value;}
        }

        public string DBParamName
        {
            get { return dbParamName;}
            set { dbParamName=value;}
        }

        public int DBParamSize
        {
            get { return dbParamSize;}
            set { dbParamSize=value;}
        }
        public DBParameter()
        {
        }
    }
}
