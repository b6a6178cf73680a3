using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Entity collection abstract type.
	/// </summary>
	/// <typeparam name="T">Entity type.</typeparam>
	[System.Diagnostics.DebuggerDisplay("Entities={entities.Count}")]
	public abstract class EntityCollection<T> : IEnumerable<T> where T : Entity, IEquatable<T>
	{
		/// <summary>
		/// Kept in insertion order; every member below delegates to this list, so duplicates are
		/// allowed and nothing is persisted by adding or removing.
		/// </summary>
		protected List<T> entities;
		
		/// <summary>
		/// Loads entity collection.
		/// </summary>
		public abstract void Load();
		
		/// <summary>
		/// Entity collection count.
		/// </summary>
		public int Count {
			get {
				return entities.Count;
			}
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public EntityCollection()
		{
			entities = new List<T>();
		}
		
		/// <summary>
		/// Adds an entity to the end of the collection.
		/// </summary>
		/// <param name="entity">Entity to add.</param>
		public virtual void Add(T entity)
		{
			entities.Add(entity);
		}


	
		/// <summary>
		/// Adds a collection of entities to the end of the collection.
		/// </summary>
		/// <param name="collection">Collection of entities to add.</param>
		public virtual void AddRange(IEnumerable<T> collection)
		{
			entities.AddRange(collection);
		}
		
		/// <summary>
		/// Removes an entity from the collection.
		/// </summary>
		/// <param name="entity">The entity to remove.</param>
		/// <returns>True if entity successfully removed, false otherwise.</returns>
		public virtual bool Remove(T entity)
		{
			return entities.Remove(entity);
		}
		
		/// <summary>
		/// Removes an entity from the collection at the specified index.
		/// </summary>
		/// <param name="index">Removal index.</param>
		public virtual void RemoveAt(int index)
		{
			entities.RemoveAt(index);
		}

	
		/// <summary>
		/// Removes all entities that match the conditions defined by the predicate.
		/// </summary>
		/// <param name="match">Predicate condition to match.</param>
		/// <returns>Number of entities removed.</returns>
		public virtual int RemoveAll(Predicate<T> match)
		{
			// A predicate that throws stops the removal and yields 0, though entities already
			// removed by List.RemoveAll before the throw may stay removed.
			try {
				return entities.RemoveAll(match);
			} catch {
				return 0;
			}
		}
		
		/// <summary>
		/// Gets index of matched entity.
		/// </summary>
		/// <param name="entity">Entity to match.</param>
		/// <returns>Index of matched entity.</returns>
		public virtual int IndexOf(T entity)
		{
			return entities.IndexOf(entity);
		}
		
		/// <summary>
		/// Inserts an entity into the collection at the specified index.
		/// </summary>
		/// <param name="index">The index of the entity.</param>
		/// <param name="entity">Entity to be inserted.</param>
		public virtual void Insert(int index, T entity)
		{
			entities.Insert(index, entity);
		}

		/// <summary>
		/// Determines whether an entity is in the collection.
		/// </summary>
		/// <param name="entity">The entity to match.</param>
		/// <returns>True if entity in collection, false otherwise.</returns>
		public virtual bool Contains(T entity)
		{
			return entities.Contains(entity);
		}
		
		
		/// <summary>
		/// Searches for an element that matches the conditions defined by the specified predicate,
		/// and returns the first occurrence within the entire List.
		/// </summary>
		/// <param name="match">Predicate condition to match.</param>
		/// <returns>First matched entity, or default value if none found.</returns>
		public T Find(Predicate<T> match)
		{
			T res;
			try {
				// Find returns default(T), which is null for these reference types, both when
				// nothing matches and when the predicate is null.
				res = entities.Find(match);
			} catch (ArgumentNullException) {
				res = default(T);
			} catch (InvalidOperationException) {
				res = default(T);
			}
			
			return res;
		}

		/// <summary>
		/// Clears all collection elements.
		/// </summary>
		public virtual void Clear()
		{
			entities.Clear();
		}
		
		/// <summary>
		/// Converts the elements in the collection to an array.
		/// </summary>
		/// <returns>Array of collection elements.</returns>
		public T[] ToArray()
		{
			return entities.ToArray();
		}
		
		
		/// <summary>
		/// Entity collection element indexer property.
		/// </summary>
		/// <param name="idx">Element index.</param>
		/// <returns>Collection element at the specified index.</returns>
		public virtual T this[int idx]
		{
			get {
				return entities[idx];
			}
			
			set {
				entities[idx] = value;
			}
		}
		
		/// <summary>
		/// Returns enumerator.
		/// </summary>
		/// <returns>Generic enumerator of collection elements.</returns>
		public IEnumerator<T> GetEnumerator()
		{
			// List<T>.Enumerator already implements IEnumerator<T>, so the cast boxes the struct
			// enumerator; modifying the collection during enumeration still throws.
			return (IEnumerator<T>) entities.GetEnumerator();	
		}
		
		
		/// <summary>
		/// Returns enumerator of non-generic IEnumerator interface.
		/// </summary>
		/// <returns>Regular IEnumerator instance.</returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () 
		{
			return (IEnumerator) GetEnumerator();
		}
	}
}
