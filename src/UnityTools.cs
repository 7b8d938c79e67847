using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers over Unity objects that several systems share.
/// </summary>
public static class UnityTools
{
}
