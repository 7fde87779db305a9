/*
 * Two plain data holders: one with an unsigned Id, and one with an Id plus an Active flag. The
 * properties only read and write their backing fields, with no validation or change tracking.
 * Defaults are 0 and false until set.
 */
namespace Sellevan.TwoNHardware.Directory.Response.Entity
{
    public class DirectoryEntity
    {
        private uint _id;

        public DirectoryEntity() { }


        public uint Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }
    }

    public class DirectoryStatusEntity
    {
        private uint _id;
        private bool _active;

        public DirectoryStatusEntity() { }


        public uint Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        public bool Active
        {
            get
            {
                return _active;
            }

            set
            {
                _active = value;
            }
        }
    }
}
