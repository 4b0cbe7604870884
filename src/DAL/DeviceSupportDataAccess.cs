/*
 * Runs two parameterized lookups against PostgreSQL. Each one opens and disposes its own
 * connection within the call, so the object holds only the connection string and no open state
 * between calls.
 */
using System;
using Encore.DAL.Interface.Prescription;
using Npgsql;

namespace Encore.DAL.Prescription
{
    /// <summary>
    /// Reads the device support data from PostgreSQL.
    /// </summary>
    public class DeviceSupportDataAccess : IDeviceSupportDataAccess
    {
        private readonly string connectionString;

        public DeviceSupportDataAccess(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public string GetDeviceCodeFromUnitModelNumber(string modelNumber)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            using (var command = new NpgsqlCommand("SELECT device_code FROM unit_model WHERE model_number = @modelNumber", connection))
            {
                // A null model number is sent as DBNull. Since = NULL matches no row in SQL, the
                // result is then null.
                command.Parameters.AddWithValue("modelNumber", (object)modelNumber ?? DBNull.Value);
                connection.Open();
                // No row gives null, and the as cast also turns a NULL device_code into null.
                return command.ExecuteScalar() as string;
            }
        }

        public void GetModeAndModeAttributeFromDBID(int modeID, out string mode, out string modeAttribute)
        {
            // Both outputs stay null when no row has the ID; when there is one, only the first row
            // is read.
            mode = null;
            modeAttribute = null;
            using (var connection = new NpgsqlConnection(connectionString))
            using (var command = new NpgsqlCommand("SELECT mode, mode_attribute FROM unit_mode WHERE id = @id", connection))
            {
                command.Parameters.AddWithValue("id", modeID);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        mode = reader.GetString(0);
                        modeAttribute = reader.GetString(1);
                    }
                }
            }
        }
    }
}
