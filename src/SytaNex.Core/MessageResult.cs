/*
 * Holds the outcome of sending a message: success, target, error text and status code.
 */
namespace SytaNex;

public sealed record MessageResult(bool Sent, string To, string? Error, int Status);
