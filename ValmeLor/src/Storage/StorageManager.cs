/*
 * Keeps integer settings in a static string-keyed dictionary and saves them to aceData.adf in
 * isolated storage as alternating key and value lines, such as musicVolume then 80.
 * LoadDataFromStorage must run first, since it creates the dictionary that StoreData and GetData
 * use. SaveDataToStorage rewrites the whole file from that dictionary.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Collections.Generic;
using ValmeLor.Utility;

namespace ValmeLor.Storage
{
    public class StorageManager
    {
        private static Dictionary<string , int> m_DataStore;

        public static void StoreData( string key , int value )
        {
            if( !m_DataStore.ContainsKey( key ) )
                m_DataStore.Add( key , value );
            else
                m_DataStore[ key ] = value;
        }

        public static int GetData( string key )
        {
            if( m_DataStore.ContainsKey( key ) )
            {
                return m_DataStore[ key ];
            }
            // Sentinel for a missing key; a stored -12345 cannot be told apart from an absent key.
            return -12345;
        }

        public static void LoadDataFromStorage()
        {
            m_DataStore = new Dictionary<string , int>();

            try
            {
                IsolatedStorageFile mStore = IsolatedStorageFile.GetUserStoreForApplication();
                if( mStore.FileExists("aceData.adf") )
                {
                    using var mFile = new StreamReader( new IsolatedStorageFileStream("aceData.adf" , 
                                                  FileMode.Open , mStore ) );

                    while( !mFile.EndOfStream )
                    {
                        string key = mFile.ReadLine();
                        // A duplicate key or an odd line count throws here; the catch reports it,
                        // and the pairs read so far remain.
                        int value = int.Parse( mFile.ReadLine() );

                        m_DataStore.Add( key , value );
                    }
                    mFile.Close();
                }
            }
            catch( System.Exception ex )
            {
                Monitor.HandleException( ex , "Loading data (" + ex.Message + ")" );
            }
        }

        public static void SaveDataToStorage()
        {
            StreamWriter mFile = null;
            try
            {
                Dictionary<string , int>.KeyCollection mKeys = m_DataStore.Keys;
                Dictionary<string , int>.ValueCollection mValues = m_DataStore.Values;

                // FileMode.Create replaces any existing file.
                mFile = new StreamWriter( new IsolatedStorageFileStream( "aceData.adf" , FileMode.Create , 
                                          IsolatedStorageFile.GetUserStoreForApplication() ) );

                for( int i = 0; i < m_DataStore.Count; i++ )
                {
                    // Keys and Values enumerate in the same order, so index i pairs each key with
                    // its value.
                    mFile.WriteLine( mKeys.ElementAt( i ) );
                    mFile.WriteLine( mValues.ElementAt( i ) );
                }
                mFile.Close();
            }
            catch
            {
                // Errors are swallowed after the writer is closed; the in-memory data is
                // unaffected.
                if( mFile != null )
                    mFile.Close();
            }
        }

        public static void DeleteAllData( string password )
        {
            // Acts only on this exact literal; afterwards SaveDataToStorage rewrites the file
            // empty.
            if( password == "confirmDelete" )
            {
                if( IsolatedStorageFile.GetUserStoreForApplication().FileExists( "aceData.adf" ) )
                    IsolatedStorageFile.GetUserStoreForApplication().DeleteFile( "aceData.adf" );

                m_DataStore.Clear();
                SaveDataToStorage();
            }
        }
    }
}
