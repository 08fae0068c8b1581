// Stand-in for the Windows registry (Microsoft.Win32), compiled only off Windows, where .NET's
// registry has nothing to give. It is not the registry: a key is a folder under the folder that the
// environment variable STUB_REGISTRY names (HKEY_LOCAL_MACHINE\SOFTWARE\Valve\Steam is the folder
// HKEY_LOCAL_MACHINE/SOFTWARE/Valve/Steam), and a value is a file of that name holding its text.
// Only what GameLocatorService calls is here.
using System;
using System.IO;

namespace Microsoft.Win32;

/// <summary>
/// 레지스트리 루트 키 (대체 구현)
/// </summary>
public static class Registry
{
    public static RegistryKey LocalMachine { get; } = new("HKEY_LOCAL_MACHINE");
}

/// <summary>
/// 레지스트리 키 (대체 구현): STUB_REGISTRY 아래의 폴더
/// </summary>
public sealed class RegistryKey : IDisposable
{
    private readonly string _name;

    internal RegistryKey(string name)
    {
        _name = name;
    }

    /// <summary>
    /// 하위 키를 엽니다. STUB_REGISTRY가 없거나 해당 폴더가 없으면 null입니다.
    /// </summary>
    public RegistryKey? OpenSubKey(string name)
    {
        string subKeyName = Path.Combine(_name, name.Replace('\\', '/'));
        return Directory.Exists(FolderOf(subKeyName)) ? new RegistryKey(subKeyName) : null;
    }

    /// <summary>
    /// 값을 읽습니다. 해당 파일이 없으면 null입니다.
    /// </summary>
    public object? GetValue(string name)
    {
        string valuePath = Path.Combine(FolderOf(_name), name);
        return File.Exists(valuePath) ? File.ReadAllText(valuePath) : null;
    }

    public void Dispose()
    {
    }

    private static string FolderOf(string keyName)
    {
        string? root = Environment.GetEnvironmentVariable("STUB_REGISTRY");
        return string.IsNullOrEmpty(root) ? string.Empty : Path.Combine(root, keyName);
    }
}
