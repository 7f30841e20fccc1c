using Microsoft.Win32;

namespace MellaLor.Utilities.Registry
{
    public static class RegistryKeyExtensions
    {
        /// <summary>
        /// Renames a sub key: its values and sub keys are copied to newName, then the old key is
        /// deleted. The registry has no rename of its own.
        /// </summary>
        public static void RenameSubKey(this RegistryKey parent, string oldName, string newName)
        {
            using (var source = parent.OpenSubKey(oldName, false))
            {
                if (source == null)
                    return;
                using (var target = parent.CreateSubKey(newName))
                {
                    CopyKey(source, target);
                }
            }
            parent.DeleteSubKeyTree(oldName);
        }

        private static void CopyKey(RegistryKey source, RegistryKey target)
        {
            foreach (var name in source.GetValueNames())
            {
                target.SetValue(name, source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(name));
            }
            foreach (var child in source.GetSubKeyNames())
            {
                using (var sourceChild = source.OpenSubKey(child, false))
                using (var targetChild = target.CreateSubKey(child))
                {
                    CopyKey(sourceChild, targetChild);
                }
            }
        }
    }
}
