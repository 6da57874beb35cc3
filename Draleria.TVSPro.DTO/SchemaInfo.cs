/*
 * Maps a table with one nullable integer Version column; the setter only stores the value and
 * raises no change events, unlike the other entities here.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;

namespace Draleria.TVSPro.DTO
{
	[global::System.Data.Linq.Mapping.TableAttribute]
	public class SchemaInfo
	{
		
		private System.Nullable<int> _Version;
		
		public SchemaInfo()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Version", DbType="Int")]
		public System.Nullable<int> Version
		{
			get
			{
				return this._Version;
			}
			set
			{
				if ((this._Version != value))
				{
					this._Version = value;
				}
			}
		}
	}
}
