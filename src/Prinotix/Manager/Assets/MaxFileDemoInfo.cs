namespace Prinotix.Manager.Assets {
    using System.Collections.Generic;
    using Prinotix.Classes.Extensions;

    /// <summary>   A maximum file demo information. </summary>
    /// <seealso cref="MaxFileInfo" />
    public class MaxFileDemoInfo : MaxFileInfo {
        /// <summary>   Initializes a new instance of the <see cref="MaxFileDemoInfo" /> class. </summary>
        /// <param name="filePath">     Full pathname of the file. </param>
        /// <param name="supportmetaData"> The supportmeta data. </param>
        public MaxFileDemoInfo ( string filePath, bool supportmetaData ) {

            // Starts with empty file data; nothing is read from the file here.
            this.FileData = new Prinotix.AssetData.MaxFileData();

            // FileName is set only for paths ending in .max, ignoring case; other paths leave it
            // unset.
            if ( filePath.EndsIgnoreCase( ".max" ) )
                this.FileName = filePath;
            
            this.IsMetadataSupport = supportmetaData;
        }

        /// <summary>   Gets the user comment. </summary>
        /// <value>   The user comment. </value>
        public string UserComment {
            get;
            internal set;
        }
        
        /// <summary>   Updates the assets described by numAssets. </summary>
        /// <param name="numAssets"> Number of assets. </param>
        internal void UpdateAssets (int numAssets) {
            // Replaces any earlier list with numAssets blank entries, giving the demo an asset
            // count without real files.
            this._assetFiles = new List<AssetItem>( numAssets );

            for ( int i = 0; i < numAssets; i++ )
                this._assetFiles.Add( new AssetItem( "", "", 0 ) );
        }
    }
}
