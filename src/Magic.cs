using System;
using System.IO;
using System.Collections.Generic;

namespace AmicEditor
{
    /// <summary>
    /// Magic class to detect file types
    /// </summary>
    public class Magic
    {
        // Basic formats supported by this class
        public List<byte[]> ImageSignatures = new List<byte[]>();
        /// <summary>
        /// Each mask is paired with the signature at the same index, so entries must always be
        /// added to both lists together.
        /// </summary>
        public List<byte[]> ImageMaskSignatures = new List<byte[]>();
        public List<byte[]> AudioSignatures = new List<byte[]>();
        public List<byte[]> AudioMaskSignatures = new List<byte[]>();


        /// <summary>
        /// Initializes this custom magic class to detect audio/image files
        /// </summary>
        public Magic()
        {
            // Images

            // PNG
            byte[] png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            // In a mask, 0xff makes that byte take part in the match and any other value lets that
            // byte be anything.
            byte[] pmsk = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            ImageSignatures.Add(png);
            ImageMaskSignatures.Add(pmsk);

            // BMP
            byte[] bmp = new byte[] { 0x42, 0x4D, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            // Only the first two bytes are tested, so any file starting with those bytes counts as
            // a match.
            byte[] bmsk = new byte[] { 0xff, 0xff, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            ImageSignatures.Add(bmp);
            ImageMaskSignatures.Add(bmsk);

            // GIF
            byte[] gif = new byte[] { 0x47, 0x49, 0x46, 0x38, 0x00, 0x00, 0x00, 0x00 };
            byte[] gmsk = new byte[] { 0xff, 0xff, 0xff, 0xff, 0x00, 0x00, 0x00, 0x00 };
            ImageSignatures.Add(gif);
            ImageMaskSignatures.Add(gmsk);

            // JPEG
            byte[] jpeg = new byte[] { 0xff, 0xd8, 0xff, 0xe0, 0x00, 0x00, 0x00, 0x00 };
            byte[] jpegmsk = new byte[] { 0xff, 0xff, 0xff, 0x00, 0x00, 0x00, 0x00, 0x00 };
            ImageSignatures.Add(jpeg);
            ImageMaskSignatures.Add(jpegmsk);

            // TIF little endian
            byte[] tif = new byte[] { 0x49, 0x49, 0x2A, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] tifmsk = new byte[] { 0xff, 0xff, 0xff, 0xff, 0x00, 0x00, 0x00, 0x00 };
            ImageSignatures.Add(tif);
            ImageMaskSignatures.Add(tifmsk);

            // "TRUEVISI"
            byte[] truevision = new byte[] { 0x54, 0x52, 0x55, 0x45, 0x56, 0x49, 0x53, 0x49 };
            byte[] truevisionmsk = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            ImageSignatures.Add(truevision);
            ImageMaskSignatures.Add(truevisionmsk);

            // Audio
            
            // Mp3 variants
            byte[] mp3_1 = new byte[] { 0x49, 0x44, 0x33, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] mp3msk_1 = new byte[] { 0xff, 0xff, 0xff, 0x00, 0x00, 0x00, 0x00, 0x00 };
            AudioSignatures.Add(mp3_1);
            AudioMaskSignatures.Add(mp3msk_1);
            // This entry and the next tie the match to particular header bytes, so MP3 files with
            // other header bytes are matched only through the first entry.
            byte[] mp3_2 = new byte[] { 0xFF, 0xFA, 0x90, 0xC0, 0x01, 0xCF, 0x00, 0x00 };
            byte[] mp3msk_2 = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0x00, 0x00 };
            AudioSignatures.Add(mp3_2);
            AudioMaskSignatures.Add(mp3msk_2);
            byte[] mp3_3 = new byte[] { 0xFF, 0xFB, 0x90, 0x6C, 0x00, 0x00, 0x00, 0x00 };
            byte[] mp3msk_3 = new byte[] { 0xff, 0xff, 0xff, 0xff, 0x00, 0x00, 0x00, 0x00 };
            AudioSignatures.Add(mp3_3);
            AudioMaskSignatures.Add(mp3msk_3);

            // Ogg
            byte[] oga = new byte[] { 0x4F, 0x67, 0x67, 0x53, 0x00, 0x02, 0x00, 0x00 };
            byte[] oga_msk = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            AudioSignatures.Add(oga);
            AudioMaskSignatures.Add(oga_msk);

            // "WAVEfmt "
            byte[] wav = new byte[] { 0x57, 0x41, 0x56, 0x45, 0x66, 0x6D, 0x74, 0x20 };
            byte[] wav_msk = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            AudioSignatures.Add(wav);
            AudioMaskSignatures.Add(wav_msk);

            // WAV
            byte[] riffwav = new byte[] { 0x52, 0x49, 0x46, 0x46, 0xA8, 0xAD, 0x03, 0x00 };
            byte[] riffwav_msk = new byte[] { 0xff, 0xff, 0xff, 0xff, 0x00, 0x00, 0x00, 0x00 };
            AudioSignatures.Add(riffwav);
            AudioMaskSignatures.Add(riffwav_msk);

        }

        /// <summary>
        /// Contains the specified Signatures, with their Masks and the specified magic bytes array
        /// </summary>
        /// <param name='Signatures'>
        /// List of signatures in the form of a byte[]
        /// </param>
        /// <param name='Masks'>
        /// List of masks in the form of a byte[]
        /// </param>
        /// <param name='magic'>
        /// Array of magic bytes which correspond to the first 8 bytes of the header of a file
        /// </param>
        public bool Contains(List<byte[]> Signatures, List<byte[]> Masks, byte[] magic)
        {
            // Guards the eight-byte loop below; both callers always pass an eight-byte buffer, so
            // this never rejects them.
            if (magic.Length < 8)
                return false;

            // For every file format
            for (int r = 0; r < Signatures.Count; r++)
            {
                /*  Bucle que comprova si els bytes del fitxer llegit es corresponen amb els d'alguna de les signatures
                    a les que s'ha passat referència. Per fer-ho simplement hem de comprovar que els bits enmascarats 
                    corresponen amb el byte de la signatura, equivalentment a l'enmascarat. El RAZONAMENT es que
                    si per exemple comparem un .mp3 (que conté l'id3 com es dels primers 2 bytes que ens apareixen) amb 
                    una imatge (que conte PNG) es faci matx amb els 0 de la màscara, amb la qual cosa indica que amb aquests 
                    no ens preocupem de comprovar si las signatura es la mateixa. */

                System.Console.WriteLine("Anem pel tipus d'arxiu: " + r);
                bool sigok = true;
                // Indexes eight bytes of each signature and mask, so every table entry must be at
                // least eight bytes long.
                for (int j = 0; j < 8 && sigok; j++)
                {
                    System.Console.WriteLine("Compare " + Signatures[r][j] + " amb " + magic[j]);
                    // 255 se usa como máscara negro que se tiene que leer
                    if ((Masks[r][j] == 255) && (Signatures[r][j] != magic[j]))
                    {
                        sigok = false;
                    }
                }
                // The first signature that fits ends the search; with an empty list the result is
                // false.
                if (sigok)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Isimagefiles the specified Filename. It's used by AmicEditor to test if a specific file is an image because if not, an alert will be displayed.
        /// </summary>
        /// <param name='Filename'>
        /// The name of the file.
        /// </param>
        public bool isImageFile(string Filename)
        {
            // The buffer stays all zero when nothing is read, and an all-zero buffer is still
            // matched against the signatures.
            byte[] buffer = new byte[8];

            if (!File.Exists(Filename))
            {
                Console.WriteLine("Magic Error: File " + Filename + " does nos exists!");
                return false;
            }
            FileStream ff;
            try
            {
                ff = File.OpenRead(Filename);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception Reading File " + e);
                return false;
            }



            int Resultat = 0;

            // Files of eight bytes or fewer are not read, so their buffer stays zero and is
            // compared as it is.
            if (ff.Length > 8)
                Resultat = ff.Read(buffer, 0, 8);
            ff.Close();

            // Comprobamos que el fichero se ha leido correctamente.
            if (Resultat >= 8)
            {
                for (int r = 0; r < 8; r++)
                {
                    Console.Write(buffer[r] + " ");
                }
            }

            Console.WriteLine(string.Empty);

            if (Contains(ImageSignatures, ImageMaskSignatures, buffer))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Isaudiofile is used by AmicEditor to test if a specific file is audiofile. It's used once AmicEditor snows the dialog to change audio files in the options window
        /// </summary>
        /// <param name='Filename'>
        /// The file named chosen previously.
        /// </param>
        public bool isAudioFile(string Filename)
        {
            // Same steps as isImageFile, against the audio tables.
            byte[] buffer = new byte[8];

            if (!File.Exists(Filename))
            {
                Console.WriteLine("Magic Error: File " + Filename + " does nos exists!");
                return false;
            }
            FileStream ff;
            try
            {
                // A missing file or one that cannot be opened returns false instead of throwing.
                ff = File.OpenRead(Filename);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception Reading File " + e);
                return false;
            }
            int Resultat = 0;
            if (ff.Length > 8)
                Resultat = ff.Read(buffer, 0, 8);
            ff.Close();

            // Comprobamos que el fichero se ha leido correctamente.
            if (Resultat >= 8)
            {
                for (int r = 0; r < 8; r++)
                {
                    Console.Write(buffer[r] + " ");
                }
            }

            Console.WriteLine(string.Empty);

            if (Contains(AudioSignatures, AudioMaskSignatures, buffer))
            {
                return true;
            }

            return false;
        }

    }
}
