/*
 * Immutable six-string record; two instances are equal when every field matches.
 */
namespace TordeRa.Services;

public sealed record LineageItem(
    string Direction,
    string Table,
    string Column,
    string RelatedTable,
    string RelatedColumn,
    string Constraint);
