namespace FileListenerLib.Objects
{
    
    class PostData
    {
        public string ImportId;
        public string FileContent;
        public string Lot;
        public string Machine;      
        public PostData(string importId, string fileContent)
        {
            this.ImportId = importId;
            this.FileContent = fileContent;
        }
        /// <summary>
        /// Reads Lot and Machine from the file name where the pattern holds {lot} and {machine}.
        /// </summary>
        public void LoadPotentialDatas(string fileName,string patternOfFile)
        {
            // With no backslash in the name, LastIndexOf gives -1 and the whole string is kept.
            var fileNameOnly = fileName.Substring(fileName.LastIndexOf('\\')+1);
            if (patternOfFile.Contains("{lot}"))
            {
                var pos1 = GetStartPos("{lot}",fileNameOnly,patternOfFile);
                var pos2 = GetEndPos("{lot}",fileNameOnly, patternOfFile);
                // Example: pattern "{lot}.Y000001.VALST.txt" and file "123456.Y000001.VALST.txt"
                // give start 0, end 6, so Lot is "123456".
                this.Lot = fileNameOnly.Substring(pos1, (pos2-pos1) );
            }

            if (patternOfFile.Contains("{machine}"))
            {
                var pos1 = GetStartPos("{machine}", fileNameOnly, patternOfFile);
                var pos2 = GetEndPos("{machine}", fileNameOnly, patternOfFile);
                this.Machine = fileNameOnly.Substring(pos1, (pos2 - pos1));
            }
        }
        /// <summary>
        /// function to get the data from a pattern that respets this pattern
        /// :param : NAME but lot does not include number 123456.Y000001.VALST.txt
        /// :Pattern : {lot}.Y000001.VALST.txt
        /// </summary>
        /// <param name="value"></param>
        /// <param name="fileName"></param>
        /// <param name="patternOfFile"></param>
        /// <returns></returns>
        private int GetEndPos(string value, string fileName, string patternOfFile)
        {
            //prend la partie du pattern qui est situé après le caractère envoyé en parametre
            var patternAfter = patternOfFile.Substring(patternOfFile.IndexOf(value)+value.Length);
            //Si le pattern ne contient pas de { => c'est qu'il etait à la fin.
            // With nothing after it, the placeholder runs to the end of the name.
            if (!patternAfter.Contains("{"))
                return patternAfter == "" ? fileName.Length : fileName.IndexOf(patternAfter);
            //sinon on cherche les { donc puisqu'il n'y a pas de { on retourne la position de la fin de notre caractère.
            patternAfter = patternAfter.Substring(0,patternAfter.IndexOf("{"));
            //meme procédé on retourne la position de la fin de notre caractère.
            return fileName.IndexOf(patternAfter);
        }
        /// <summary>
        /// function that return the start pos of the wanted value
        /// :Parameter  value {lot} or {machine}
        /// :pattern : {lot}.Y000001.VALST.txt
        /// :file name : 123456.Y000001.VALST.txt  
        /// </summary>
        /// <param name="value"></param>
        /// <param name="fileName"></param>
        /// <param name="patternOfFile"></param>
        /// <returns></returns>
        private int GetStartPos(string value, string fileName, string patternOfFile)
        {
            // A placeholder at the start of the pattern starts at the start of the file name.
            if (patternOfFile.IndexOf(value)==0) 
                return 0;
            var patternBefore = patternOfFile.Substring(0, patternOfFile.IndexOf(value));
            if (!patternBefore.Contains("{")) //premiere pos
                return patternBefore.Length;
            patternBefore = patternBefore.Substring(patternBefore.LastIndexOf("}")+1); //on prend tout ce qui est situé après le caractère avant {
            // Only the literal text after the previous placeholder is searched; the first match in
            // the file name is taken.
            return fileName.IndexOf(patternBefore)+patternBefore.Length; // on retourne la position du string dans le fichier correspondant au pattern puis on y ajoute le nombre de caractère trouvé


        }
        }
}
