/*
 * Static helpers that write FileBoxes, Masters, Tasks and Users objects to XML files with
 * XmlSerializer, and read FileBoxes back. Each method builds its own serializer and opens the file
 * inside a using block, so the stream is closed even when serialization throws. Only FileBoxes has
 * a load method.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace MIVOLIX.PrideNia.Coordination
{
    public class RWViewCollection
    {
        /// <summary>
        /// FileBoxリストをxml形式でファイル保存する。
        /// </summary>
        /// <param name="saveFilePath"></param>
        /// <param name="fileBoxes"></param>
        public static void SaveXmlFileBoxes(String saveFilePath, FileBoxes fileBoxes)
        {
            // XmlSerializer needs FileBoxes and the types it holds to be public with parameterless
            // constructors, or this constructor throws.
            XmlSerializer xser = new XmlSerializer(typeof(FileBoxes));
            // FileMode.Create truncates any existing file first, so a failure during Serialize
            // leaves a partial file behind.
            using (FileStream stream = new FileStream(saveFilePath, FileMode.Create))
            {
                xser.Serialize(stream, fileBoxes);
            }
        }

        /// <summary>
        /// xml形式のファイルからFileBoxリストを読み込む
        /// </summary>
        /// <param name="loadFilePath"></param>
        /// <returns></returns>
        public static FileBoxes LoadXmlFileBoxes(String loadFilePath)
        {
            FileBoxes fileBoxes;

            XmlSerializer xser = new XmlSerializer(typeof(FileBoxes));
            // FileMode.Open throws FileNotFoundException when the path does not exist, so a
            // missing file never yields an empty list.
            using (FileStream stream = new FileStream(loadFilePath, FileMode.Open))
            {
                // Deserialize throws InvalidOperationException on malformed XML or on a root
                // element that does not match FileBoxes.
                fileBoxes = (FileBoxes)xser.Deserialize(stream);
            }

            return fileBoxes;
        }

        /// <summary>
        /// Masterリストをxml形式でファイル保存する
        /// </summary>
        /// <param name="saveFilePath"></param>
        /// <param name="masters"></param>
        public static void SaveXmlMasters(String saveFilePath, Masters masters)
        {
            XmlSerializer xser = new XmlSerializer(typeof(Masters));
            using (FileStream stream = new FileStream(saveFilePath, FileMode.Create))
            {
                xser.Serialize(stream, masters);
            }
        }

        /// <summary>
        /// Taskリストをxml形式でファイル保存する
        /// </summary>
        /// <param name="saveFilePath"></param>
        /// <param name="tasks"></param>
        public static void SaveXmlTasks(String saveFilePath, Tasks tasks)
        {
            XmlSerializer xser = new XmlSerializer(typeof(Tasks));
            using (FileStream stream = new FileStream(saveFilePath, FileMode.Create))
            {
                xser.Serialize(stream, tasks);
            }
        }

        /// <summary>
        /// Userリストをxml形式でファイル保存する
        /// </summary>
        /// <param name="saveFilePath"></param>
        /// <param name="users"></param>
        public static void SaveXmlUsers(String saveFilePath, Users users)
        {
            XmlSerializer xser = new XmlSerializer(typeof(Users));
            using (FileStream stream = new FileStream(saveFilePath, FileMode.Create))
            {
                xser.Serialize(stream, users);
            }
        }
    }
}
