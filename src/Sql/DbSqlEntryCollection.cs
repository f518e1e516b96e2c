using System.Collections;
using System.Collections.Specialized;

namespace Grove.Sql
{
	/// <summary>
	/// Represent the collection of the Grove.Sql.DbSqlEntry  object
	/// </summary>
	public class DbSqlEntryCollection: NameObjectCollectionBase
	{
		public DbSqlEntryCollection() {}
		/// <summary>
		/// Names must be unique among entries; BaseAdd does not reject a duplicate, and lookup by
		/// name returns the first.
		/// </summary>
		public DbSqlEntryCollection(params DbSqlEntry[] sqlEntries)
		{
			foreach(DbSqlEntry sqlEntry in sqlEntries)
				BaseAdd(sqlEntry.Name,sqlEntry);
		}

		/// <summary>
		/// Reads the first table of the XML file; each row gives a name in column 0 and command
		/// text in column 1, always as a text command.
		/// </summary>
		public static DbSqlEntryCollection GetSqlEntriesFromXml(string fileName)
		{
			DbSqlEntryCollection dbSqlEntries = new DbSqlEntryCollection();
            
			EntityData list=new EntityData();
			list.ReadXml(fileName);

			foreach(System.Data.DataRow dr in list.CurrentTable.Rows)
				dbSqlEntries.Add(new DbSqlEntry( dr[0].ToString(),dr[1].ToString()));

			return dbSqlEntries;
		}
		
		/// <summary>
		/// Adds the specified Grove.Sql.DbSqlEntry object to the collection 
		/// by using the specified key.
		/// </summary>
		/// <param name="sqlEntry">
		/// An Grove.Sql.DbSqlEntry object that represent a 
		/// SQL command entry to add
		/// </param>
		public void Add(DbSqlEntry sqlEntry)
		{
			BaseAdd(sqlEntry.Name,sqlEntry);
		}

		/// <summary>
		/// Removes the entries with the specified key from the System.Collections.Specialized.NameObjectCollectionBase instance.
		/// </summary>
		/// <param name="name">The key of the entry to remove.</param>
		public void Remove(string name)
		{
			BaseRemove(name);
		}

		/// <summary>
		/// Removes the entry at the specified index of the System.Collections.Specialized.NameObjectCollectionBase instance.
		/// </summary>
		/// <param name="index">The zero-based index of the entry to remove.</param>
		public void RemoveAt(int index)
		{
			BaseRemoveAt(index);
		}

		/// <summary>
		/// Gets a Grove.Sql.DbSqlEntry object at a specified index
		/// </summary>
		public DbSqlEntry this[int index]
		{
			get 
			{ 
				return (DbSqlEntry)BaseGet(index);
			}
		}
	
		/// <summary>
		/// Gets a the Grove.Sql.DbSqlEntry specified by name
		/// </summary>
		public DbSqlEntry this[string name]
		{
			get 
			{ 
				return (DbSqlEntry)BaseGet(name);
			}
		}

		/// <summary>
		/// Returns System.Collections.IEnumerator instance in current instance
		/// </summary>
		/// <returns>System.Collections.IEnumerator instance </returns>
		public IEnumerator GetEnumerator() 
		{
			// Wraps the key enumerator so that Current yields entries instead of key strings.
			return new DbSqlEntryCollectionEnumerator(base.GetEnumerator(),this);
		}

		private class DbSqlEntryCollectionEnumerator : IEnumerator
		{
			private IEnumerator _enumerator;
			private DbSqlEntryCollection _dbSqlentries=null;

			public DbSqlEntryCollectionEnumerator(IEnumerator enumerator,DbSqlEntryCollection  dbSqlentries)
			{
				_enumerator=enumerator;
				_dbSqlentries=dbSqlentries;
			}
			public virtual bool MoveNext() 
			{
				return _enumerator.MoveNext();
			}

			public virtual object Current 
			{
				get 
				{
					// Looks up by key on each access, so duplicate keys all resolve to the first
					// entry.
					return _dbSqlentries[_enumerator.Current.ToString()];
				}
			}
		
			public virtual void Reset() 
			{ 
				_enumerator.Reset();
			}
		}
	}
}
