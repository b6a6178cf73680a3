using System;
using System.Data;
using System.Diagnostics;

namespace DORDANOR.Model.Databases.Entities
{
	/// <summary>
	/// Read-only view of the installation identifier; writing through this entity throws
	/// NotSupportedException.
	/// </summary>
	[DebuggerDisplay("Guid={guid}")]
	public class EntityInstance : Entity, IEquatable<EntityInstance>
	{
		public EntityInstance()
		{
			Clear();
		}

		private string guid;
		/// <summary>
		/// Получает/задает guid.
		/// </summary>
		/// <value>
		/// guid.
		/// </value>
		public string Guid
		{
			get { return guid; }
			set
			{
				// Null becomes an empty string and surrounding spaces are trimmed before
				// comparison, so " a " and "a" count as the same value.
				var valueTmp = value != null ? value.Trim() : string.Empty;
				if (valueTmp == guid)
					return;
				guid = valueTmp;
				changed = true;
			}
		}

		/// <summary>
		/// Загружает информацию о приложении.
		/// </summary>
		/// <returns>true - загружен, false - ошибка при загрузке.</returns>
		public bool Load()
		{
			const string q = "SELECT Guid FROM Instance";

			Clear();

			// Only the first row of Instance is used; an empty table makes Load return false with
			// an empty guid.
			using (var dR = Database.GetProvider().ExecuteReader(q))
			{
				if (dR.Read())
				{
					guid = dR.GetString(0);
					changed = false;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Обновляет сведения в БД об информации о приложении.
		/// </summary>
		/// <returns>true - обновлено, false ошибка при добавлении.</returns>
		public override bool Update()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Добавляет сведения в БД об информации о приложении.
		/// </summary>
		/// <returns>true - добавления, false ошибка при добавлении.</returns>
		public override bool Insert()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Удаляет сведения в БД об информации о приложении.
		/// </summary>
		/// <returns>true - удалено, false ошибка при удалении.</returns>
		public override bool Delete()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns true if the entity is loaded and contains valid data.
		/// </summary>
		/// <returns>true - the entity is loaded and contains valid data, otherwise - false.</returns>
		public override bool IsValid()
		{
			return !string.IsNullOrEmpty(guid);
		}

		/// <summary>
		/// Деинициализирует. С обнулением данных.
		/// </summary>
		public override void Clear()
		{
			guid = string.Empty;

			changed = false;
		}

		public bool Equals(EntityInstance e)
		{
			if (e == null)
				return false;
			if (ReferenceEquals(this, e))
				return true;
			return guid == e.guid;
		}

		public override bool Equals(Entity e)
		{
			return Equals(e as EntityInstance);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EntityInstance);
		}

		public override int GetHashCode()
		{
			// guid is never null after Clear or the setter, so GetHashCode does not throw on a
			// fresh instance.
			return guid.GetHashCode();
		}
	}
}
