using System;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Database entity abstract type.
	/// </summary>
	public abstract class Entity : IEquatable<Entity>
	{
		/// <summary>
		/// Updates the entity.
		/// </summary>
		/// <returns>True if entity updated, false otherwise.</returns>
		public abstract bool Update();
		
		/// <summary>
		/// Inserts the entity.
		/// </summary>
		/// <returns>True if insertion was successful, false otherwise.</returns>
		public abstract bool Insert();
		
		/// <summary>
		/// Deletes the entity.
		/// </summary>
		/// <returns>True if delete was successful, false otherwise.</returns>
		public abstract bool Delete();
		
		/// <summary>
		/// Clears entity data.
		/// </summary>
		public abstract void Clear();
		
		/// <summary>
		/// Determines whether the entity is valid.
		/// </summary>
		/// <returns>True if entity valid, false otherwise.</returns>
		public abstract bool IsValid();
		
		/// <summary>
		/// Tests for equality.
		/// </summary>
		/// <param name="e">Entity to test.</param>
		/// <returns>True if entities are equal, false otherwise.</returns>
		public abstract bool Equals(Entity e);
		
		/// <summary>
		/// Generates hash code for entity.
		/// </summary>
		/// <returns>Hash code value.</returns>
		public abstract override int GetHashCode();
		
		/// <summary>
		/// Tests for equality with an object.
		/// </summary>
		/// <param name="obj">Object to test.</param>
		/// <returns>True if equal, false otherwise.</returns>
		public abstract override bool Equals(object obj);
		
		/// <summary>
		/// Indicates whether entity data changed since last load or save.
		/// </summary>
		public bool changed {
			// Derived setters raise this flag only when a value really differs after normalising,
			// so assigning the same value leaves it false.
			get;
			// Subclasses lower the flag after a successful load, save or delete, and Clear resets
			// it, so a freshly cleared entity reports no unsaved changes.
			protected set;
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		protected Entity()
		{
		}
	}
}
