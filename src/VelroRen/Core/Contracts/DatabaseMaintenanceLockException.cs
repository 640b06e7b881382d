/*
 * A dedicated exception type derived from InvalidOperationException, so any handler that catches
 * that base type also catches it. It offers the usual message and inner-exception constructors,
 * plus the serialization constructor that goes with the Serializable attribute.
 */
using System;
using System.Runtime.Serialization;

namespace VelroRen.Core.Contracts;

[Serializable]
public sealed class DatabaseMaintenanceLockException : InvalidOperationException {
    public DatabaseMaintenanceLockException() { }

    public DatabaseMaintenanceLockException(string message)
        : base(message) { }

    public DatabaseMaintenanceLockException(string message, Exception innerException)
        : base(message, innerException) { }

    private DatabaseMaintenanceLockException(SerializationInfo info,
        StreamingContext context)
        : base(info, context) { }
}
