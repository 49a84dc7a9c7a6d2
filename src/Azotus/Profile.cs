using System;
using System.IO;

namespace Azotus
{
    public class Profile
    {
        // Full path of a profile's settings file: null name is the class's own, null folder the user's ApplicationData
        public string VerifyFileName(string fileName, string fldrPath, bool addExtension)
        {
            // Uses the runtime type name, so a derived profile falls back to its own class name.
            if (fileName == null)
                fileName = this.GetType().Name;
            if (fldrPath == null)
                fldrPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // A rooted fileName makes Path.Combine ignore fldrPath.
            return Path.Combine(fldrPath, addExtension ? fileName + ".json" : fileName);
        }//end VerifyFileName
    }//end Profile

}//end namespace Azotus
