/*
 * Declares the database access the controllers use: a query is prepared, parameters are added by
 * name and DbType, and a parameterless Execute call runs it, while overloads taking a string run
 * that text instead. Transactions, a write-only Synchronous switch, maintenance commands and Close
 * complete it; SQLite is the only named provider type.
 */
using System;
using System.Data;

namespace DORDANOR.Model.Databases {

    public enum PROVIDER_TYPE : int {
        UNDEFINED     = 0x000,
        SQLITE        = 0x001
    }

    public interface IDatabaseProvider {

        PROVIDER_TYPE ProviderType { get; }

        void PrepareQuery( string sql );
        /// <summary>
        /// RepetitionsController names parameters without the $ that its SQL text uses, for example
        /// "UserId" for $UserId.
        /// </summary>
        void AddParam( string name, object value, DbType type );

        IDataReader ExecuteReader();
        IDataReader ExecuteReader( string sql );
        int ExecuteInt();
        int ExecuteInt( string sql );
        object ExecuteScalar();
        object ExecuteScalar( string sql );
        int ExecuteNonQuery();
        int ExecuteNonQuery( string sql );
        Int64 Insert();
        Int64 Insert( string sql );

        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();

        void Close();

        bool Synchronous { set; }

        // maintenance

        void VacuumDatabase();
        string IntegrityCheck();
        void AnalyzeDatabase();
    }
}
