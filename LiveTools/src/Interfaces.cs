/*
 * Declares small contracts for cursor-style stepping and releasing, plus a shared string-to-int
 * index.
 */
using System;
using System.Collections.Generic;

internal interface ICursorProvider
{
  ICursor GetCursor();
}

internal interface IReleasable
{
  void Release();
}

internal interface ICursor
{
  bool MoveNext();
  object Current();
  void Reset();
}

internal sealed class LookupTables
{
  internal static Dictionary<string, int> Index;
}
