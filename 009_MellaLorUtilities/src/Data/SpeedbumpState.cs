/*
 * Adds one timestamped row per event to the SpeedbumpStates table and counts the rows dated today;
 * property values live in an array indexed by the Fields enum.
 */
using System;
using System.Data;
using System.Linq;


namespace MellaLor.Utilities.Data
{
	public class SpeedbumpState : BaseTable
	{
		private const int _versionID = 1;
		private const string _tableName = "SpeedbumpStates";
		
		public override string TableName
		{
			get { return _tableName; }
		}
		
		public override int VersionID
		{
			get { return _versionID; }
		}

	    public long? Key
		{
            // The cast yields null while the Key slot is unset.
            get { return (long?)_values[(int)Fields.Key]; }	    }

	    public DateTime EventTime
		{
            // Reading before a value is set throws, because a null slot cannot unbox to DateTime.
            get { return (DateTime)_values[(int)Fields.EventTime]; }	    
		
            set {_values[(int)Fields.EventTime]=  value; }}


        public override string CreateTableSQL()
        {
            // Key autoincrements, so Insert names only the EventTime column.
            string sql = string.Format("create table [{0}]([Key] Integer primary key autoincrement, [EventTime] datetime not null)", TableName);
            return sql;
        }

        /// <summary>
        /// Sized to the largest Fields value plus one, here 2, so each field has its own slot.
        /// </summary>
        private readonly object[] _values= new object[Enum.GetValues(typeof (Fields)).Cast<int>().Max()+1];
		private enum Fields {Key=0, EventTime=1}
		public SpeedbumpState()
		{
		}

        public void Insert(IDbConnection conn)
        {
            DateTime dt = DateTime.Now;
            using(IDbCommand cmd = conn.CreateCommand())
            {
                // Stores the current local time in DateTimeFormat, not the EventTime property,
                // which is why GetTodaysDisplays compares against local dates.
                cmd.CommandText = string.Format("insert into {0}(EventTime)values('{1}')", TableName, dt.ToString(DateTimeFormat));
                cmd.ExecuteNonQuery();   
            }
        }
        public int GetTodaysDisplays(IDbConnection conn)
        {
            int rv = 0;
            using (IDbCommand cmd = conn.CreateCommand())
            {
                // SQLite date('now') is UTC while Insert stores local time, so the current date
                // is taken with the 'localtime' modifier.
                cmd.CommandText = string.Format("select count(*) from {0} cs1 where date(cs1.EventTime)=date('now','localtime')", TableName);
                // The count is converted to int; with no rows for today count(*) gives 0.
                rv = Convert.ToInt32(cmd.ExecuteScalar());
            }

            return rv;
        }
    }
}
