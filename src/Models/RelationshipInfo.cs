namespace TordeRa.Models;

/// <summary>
/// One foreign key: Table.Column references ReferencedTable.ReferencedColumn. The grid of the
/// Relationship Explorer shows the members in this order.
/// </summary>
public sealed record RelationshipInfo(string Name, string Table, string Column, string ReferencedTable, string ReferencedColumn);
