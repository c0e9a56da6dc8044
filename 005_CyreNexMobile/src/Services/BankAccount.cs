/*
 * Immutable record holding one bank account's identifier, name, number, decimal balance and
 * currency code.
 */
namespace CyreNex.Mobile.Services;

public sealed record BankAccount(Guid Id, string Name, string Number, decimal Balance, string Currency);
