/*
 * Checks file-type detection by content. Each test writes small byte arrays or text into a
 * temporary folder, asks Magic whether the file is audio or an image, and deletes the folder in
 * finally even when an assertion fails.
 */
using System;
using System.IO;
using NUnit.Framework;

namespace AmicEditor.Tests {
	[TestFixture]
	public class MagicTests {
		[Test]
		public void AnyWavIsAudioAndTextIsNot() {
			string dir = GalleryTests.NewGalleryFolder();
			try {
				// Only these few bytes are written, so detection must work from a short prefix.
				File.WriteAllBytes(dir+"/bell.wav", new byte[] {0x52,0x49,0x46,0x46,0xc8,0x25,0x00,0x00,
					0x57,0x41,0x56,0x45,0x66,0x6d,0x74,0x20,0x10,0x00});
				File.WriteAllText(dir+"/notes.txt", "Not a sound at all.");
				Magic magic = new Magic();
				Assert.IsTrue(magic.isAudioFile(dir+"/bell.wav"));
				Assert.IsFalse(magic.isAudioFile(dir+"/notes.txt"));
			} finally {
				Directory.Delete(dir, true);
			}
		}

		[Test]
		public void CameraJpegIsAnImage() {
			string dir = GalleryTests.NewGalleryFolder();
			try {
				File.WriteAllBytes(dir+"/camera.jpg", new byte[] {0xff,0xd8,0xff,0xe1,0x00,0x16,0x45,0x78,0x69,0x66});
				Assert.IsTrue(new Magic().isImageFile(dir+"/camera.jpg"));
			} finally {
				Directory.Delete(dir, true);
			}
		}
	}
}
