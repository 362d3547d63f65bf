/*
 * Records that describe one table's schema as a name plus lists of columns, indexes and foreign
 * keys.
 */
using System.Collections.Generic;
using TordeRa.Models;

namespace TordeRa.Services;

/// <summary>
/// Record equality compares these lists by reference, so two templates with identical contents but
/// separate lists are unequal.
/// </summary>
public sealed record AccessSchemaTemplate(
    string Table,
    List<AccessSchemaTemplateColumn> Columns,
    List<DatabaseIndexInfo> Indexes,
    List<DatabaseForeignKeyInfo> ForeignKeys);

public sealed record AccessSchemaTemplateColumn(
    string Name,
    string DataType,
    bool Nullable,
    bool PrimaryKey,
    string DefaultValue,
    int Ordinal);
