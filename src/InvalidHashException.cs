/*
 * An exception that carries only a message.
 */
using System;

public class InvalidHashException : Exception
{
    public InvalidHashException(string message):base(message)
    {
    }
}
