using System;

namespace TordeRa.Services;

/// <summary>Named filter expressions per connection + table.</summary>
public sealed record SavedFilter(string Connection, string Table, string Name, string Expression, DateTime SavedAt);
