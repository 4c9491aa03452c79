/*
 * Rewrites file-path properties of an object in place. For each name the object lists as a
 * supporting-file property, the value of the public property with that name is passed to the
 * callback and replaced with the path the callback returns.
 */
namespace ContentManager.DataModel;

using System.Collections.Generic;
using System.Reflection;

public static class FileSupportedUtils
{
    public static void ChangeSupportedFiles(IFileSupported fs, ChangeSupportedFileIterator iterator)
    {
        var props = new List<PropertyInfo>(fs.GetType().GetProperties());

        var filePropNames = fs.SupportingFilePropertyNames;
        for (var i = 0; i < filePropNames.Length; i++)
        {
            var filePropName = filePropNames[i];
            var pi = props.Find(testInfo => testInfo.Name == filePropName);

            // Names with no matching public property are skipped. When the callback is null,
            // nothing is changed.
            if (pi != default(PropertyInfo) && iterator != null)
            {
                var orgFilePath = (string)pi.GetValue(fs, null);
                iterator(orgFilePath, out var newFilePath);
                pi.SetValue(fs, newFilePath, null);
            }
        }
    }
}
