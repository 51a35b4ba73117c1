/*
 * Parameter type and direction codes that SqlDBOperator.PrepareParameter maps to SqlClient values.
 */
using System;

namespace DA
{
    public enum DBParameterType
    {
        Int=0,
        String,
        Number,
        DateTime,
        Cursor,
        Text,
        Blob
    }

    public enum DBParameterDirection
    {
        Input = 0,
        InputOutput,
        Output,
        ReturnValue
    }
}
