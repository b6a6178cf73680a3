using System;
using System.Linq;
using System.Data;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Represent a row to TreeNodes table.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("CourseId={CourseId}, TreeNumber={TreeNumber}, PageNumber={PageNumber}")]
	internal class EntityTreeNode: Entity, IEquatable<EntityTreeNode>
	{
		/// <summary>
		/// CourseId, TreeNumber and PageNumber form the key; LT, RT and Depth are the node's stored
		/// position data.
		/// </summary>
		private int courseId;
		private short treeNumber;
		private int pageNumber;
		private int lT;
		private int rT;
		private int depth;
		private DateTime modified;

		/// <summary>
		/// Course id.
		/// </summary>
		public int CourseId {
			get { return courseId; }
			set {
				int id= value > 0 ? value: 0;
				if( id != courseId ) {
					courseId= id;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the tree number.
		/// </summary>
		/// <value>The tree number.</value>
		public short TreeNumber {
			get { return treeNumber; }
			set {
				short num= value > 0 ? value: (short)0;
				if( num != treeNumber ) {
					treeNumber= num;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the page number.
		/// </summary>
		/// <value>The page number.</value>
		public int PageNumber {
			get { return pageNumber; }
			set {
				int num= value > 0 ? value: 0;
				if( num != pageNumber ) {
					pageNumber= num;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the left t.
		/// </summary>
		/// <value>The left t.</value>
		public int LT {
			get { return lT; }
			set {
				// LT, RT and Depth are clamped at 0 like the ids; a negative value is stored as 0.
				int val= value > 0 ? value: 0;
				if( val != lT ) {
					lT= val;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the right t.
		/// </summary>
		/// <value>The right t.</value>
		public int RT {
			get { return rT; }
			set {
				int val= value > 0 ? value: 0;
				if( val != rT ) {
					rT= val;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the depth.
		/// </summary>
		/// <value>The depth.</value>
		public int Depth {
			get { return depth; }
			set {
				int val= value > 0 ? value: 0;
				if( val != depth ) {
					depth= val;
					changed= true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the modified.
		/// </summary>
		/// <value>The modified.</value>
		public DateTime Modified {
			get { return modified; }
			set {
				if( value != modified ) {
					modified= value;
					changed= true;
				}
			}
		}

		public EntityTreeNode(): base() {
			this.Clear();
		}

		/// <summary>
		/// Load the specified page node of a course tree.
		/// </summary>
		public bool Load(int courseId, short treeNumber, int pageNumber) {
			this.Clear();

			// All three key values must be positive or the method returns false without querying.
			if( courseId <= 0 || pageNumber <= 0 || treeNumber <= 0 ) {
				return false;
			}
			
			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();
			db.PrepareQuery("SELECT LT, RT, Depth, Modified FROM TreeNodes WHERE CourseId = $CourseId AND TreeNumber = $TreeNumber AND PageNumber = $PageNumber");
			db.AddParam("CourseId", courseId, DbType.Int32);
			db.AddParam("TreeNumber", treeNumber, DbType.Int16);
			db.AddParam("PageNumber", pageNumber, DbType.Int32);
			using( IDataReader reader= db.ExecuteReader() ) {
				if( reader.Read() ) {
					this.courseId= courseId;
					this.treeNumber= treeNumber;
					this.pageNumber= pageNumber;
					// Column indexes follow the SELECT order LT, RT, Depth, Modified.
					this.lT= reader.GetInt32(0);
					this.rT= reader.GetInt32(1);
					this.depth= reader.GetInt32(2);
					this.modified= reader.GetDateTime(3);
					// A loaded record starts unchanged, so Update needs a property change first.
					this.changed= false;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Update data base registry.
		/// </summary>
		public override bool Update() {
			// Unchanged or invalid records are not written and the result is false.
			if( ! this.changed || ! this.IsValid() ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();

			db.PrepareQuery("UPDATE TreeNodes SET LT = $LT, RT = $RT, Depth = $Depth, Modified = $Modified WHERE CourseId = $CourseId AND TreeNumber = $TreeNumber AND PageNumber = $PageNumber");
			db.AddParam("CourseId", this.courseId, DbType.Int32);
			// TreeNumber is passed as UInt16 here and in Insert, but as Int16 in Load and Delete;
			// positive short values fit both.
			db.AddParam("TreeNumber", this.treeNumber, DbType.UInt16);
			db.AddParam("PageNumber", this.pageNumber, DbType.Int32);
			db.AddParam("LT", this.lT, DbType.Int32);
			db.AddParam("RT", this.rT, DbType.Int32);
			db.AddParam("Depth", this.depth, DbType.Int32);
			db.AddParam("Modified", this.modified, DbType.DateTime);

			int affected= db.ExecuteNonQuery();
			if( affected > 0 ) {
				this.changed= false;
			}

			return affected > 0;
		}

		/// <summary>
		/// Insert into data base.
		/// </summary>
		public override bool Insert() {
			if( ! this.changed || ! this.IsValid() ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();
			// Plain INSERT with no OR REPLACE, unlike the other entities, so inserting an existing
			// key fails at the database rather than overwriting.
			db.PrepareQuery("INSERT INTO TreeNodes (CourseId, TreeNumber, PageNumber, LT, RT, Depth, Modified) VALUES ($CourseId, $TreeNumber, $PageNumber, $LT, $RT, $Depth, $Modified)");
			db.AddParam("CourseId", this.courseId, DbType.Int32);
			db.AddParam("TreeNumber", this.treeNumber, DbType.UInt16);
			db.AddParam("PageNumber", this.pageNumber, DbType.Int32);
			db.AddParam("LT", this.lT, DbType.Int32);
			db.AddParam("RT", this.rT, DbType.Int32);
			db.AddParam("Depth", this.depth, DbType.Int32);
			db.AddParam("Modified", this.modified, DbType.DateTime);

			int affected= db.ExecuteNonQuery();
			if( affected > 0 ) {
				this.changed= false;
			}

			return affected > 0;
		}

		/// <summary>
		/// Remove from data base.
		/// </summary>
		public override bool Delete() {
			// All three key fields must be set before a delete is issued.
			if( this.courseId == 0 || this.pageNumber == 0 || this.treeNumber == 0 ) {
				return false;
			}

			DORDANOR.Model.Databases.IDatabaseProvider db= DORDANOR.Model.Databases.Database.GetProvider();
			db.PrepareQuery("DELETE FROM TreeNodes WHERE CourseId = $CourseId AND TreeNumber = $TreeNumber AND PageNumber = $PageNumber");
			db.AddParam("CourseId", this.courseId, DbType.Int32);
			db.AddParam("TreeNumber", this.treeNumber, DbType.Int16);
			db.AddParam("PageNumber", this.pageNumber, DbType.Int32);

			int affected= db.ExecuteNonQuery();
			if( affected > 0 ) {
				// A successful delete resets the object to the empty, invalid state.
				this.Clear();
			}
			return affected > 0;
		}

		/// <summary>
		/// Check for valid stored value.
		/// </summary>
		public override bool IsValid() {
			return this.courseId > 0 && this.treeNumber > 0 && this.pageNumber > 0;
		}

		/// <summary>
		/// Clear current selected object.
		/// </summary>
		public override void Clear() {
			courseId= 0;
			treeNumber= 0;
			pageNumber= 0;
			lT= 0;
			rT= 0;
			depth= 0;
			modified= DateTime.MinValue;
			changed= false;
		}

		#region IEquatable

		public bool Equals(EntityTreeNode e) {
			if( e == null ) {
				return false;
			}

			if( object.ReferenceEquals( this, e ) ) {
				return true;
			}

			return courseId == e.courseId && treeNumber == e.treeNumber && pageNumber == e.pageNumber;
		}

		/// <summary>
		/// Compare object from class.
		/// </summary>
		/// <returns>The equals.</returns>
		/// <param name="e">E.</param>
		public override bool Equals(Entity e) {
			return Equals(e as EntityTreeNode);
		}

		/// <summary>
		/// Compare object from class object, dynamic cast.
		/// </summary>
		/// <returns>The equals.</returns>
		/// <param name="obj">Object.</param>
		public override bool Equals(object obj) {
			return Equals(obj as EntityTreeNode);
		}

		/// <summary>
		/// Hash code for this instance.
		/// </summary>
		public override int GetHashCode() {
			// XOR of the three key fields, matching Equals.
			return courseId.GetHashCode() ^ treeNumber.GetHashCode() ^ pageNumber.GetHashCode();
		}

		#endregion
	}
}
