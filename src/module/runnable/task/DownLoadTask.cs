/*
 * Downloads a URL into a local file and returns its absolute path. The response is copied in 1 KB
 * chunks with WebRequest, and progress is reported after each chunk. The default folder is
 * "download" under the current directory. The file name comes from the URL's last path segment or
 * a random 10-character string. An existing file is never reused: a numbered name like a(1).zip is
 * chosen instead. Release, called from another thread, sets a flag that is checked between chunks.
 * The next check then throws, and the finally block deletes the partial file.
 */
using System;
using System.IO;
using System.Net;
using weltator.net.util;
using weltator.util;

namespace weltator.module.runnable.task
{
    public class DownLoadTask : BaseTask<string>
    {
        /**
         * 下载目录
         */
        private readonly string PARENT_DIRECTORY = "download";

        /// <summary>
        /// Receives bytes written so far and the response's ContentLength, which is -1 when the
        /// server sends no length; it is invoked on the worker thread.
        /// </summary>
        public Action<long, long> Progress;

        /**
         * 文件的打开模式,默认CREATE
         */
        private readonly FileMode _fileMode;

        /**
         * 文件下载地址
         */
        private readonly string _url;

        /**
         * 文件存放目录
         */
        private readonly string _parentPath;

        /**
         * 文件命名
         */
        private readonly string _fileName;

        /**
         * 下载文件本地绝对地址
         */
        private string abs_path;

        /// <summary>
        /// PRE until Go picks a path, DOWNLOADING during the transfer, and COMPLETED in the finally
        /// block whatever the outcome.
        /// </summary>
        private Status status = Status.PRE;

        private bool released = false;

        public DownLoadTask(string url, string fileName = null, string parentPath = null,
            FileMode fileMode = FileMode.Create)
        {
            _url = url;
            _parentPath = parentPath;
            _fileMode = fileMode;
            _fileName = fileName;
        }

        protected override string Go()
        {
            string url = this._url;
            FileMode fileMode = this._fileMode;
            string parentPath = this._parentPath;
            string fileName = this._fileName;

            if (string.IsNullOrEmpty(parentPath))
            {
                parentPath = PARENT_DIRECTORY;
            }

            if (!Directory.Exists(parentPath))
            {
                Directory.CreateDirectory(parentPath);
            }

            if (string.IsNullOrEmpty(fileName))
            {
                fileName = GetFileName(url);
            }

            string file_path = parentPath + "/" + fileName;
            // Set before the request so the finally block has a path; it is recomputed once a free
            // file name is chosen.
            this.abs_path = Directory.GetCurrentDirectory() + "/" + file_path;
            status = Status.DOWNLOADING;

            Stream stream = null, fileStream = null;
            WebResponse webResponse = null;
            try
            {
                WebRequest webRequest = WebRequest.Create(url);
                webResponse = webRequest.GetResponse();
                long length = webResponse.ContentLength;

                // Splits file_path rather than fileName, so file_name_only keeps the folder. For
                // example, "download/a.zip" gives "download/a" and "zip", then tries
                // "download/a(1).zip"; "download/a" tries "download/a(1)".
                int index = file_path.LastIndexOf(".");
                string suffix = "";
                string file_name_only = file_path;
                if (index > 0)
                {
                    suffix = file_path.Substring(index + 1, file_path.Length - index - 1);
                    file_name_only = file_path.Substring(0, index);
                }

                int file_exist_count = 0;
                // Counts up until a name is free. For example, if a.zip and a(1).zip exist, the
                // counter reaches 2 and the file becomes a(2).zip.
                while (File.Exists(file_path))
                {
                    file_exist_count++;
                    string tempPath = file_name_only + "(" + file_exist_count + ")" + (suffix.Length > 0 ? "." + suffix : "");
                    if (!File.Exists(tempPath))
                    {
                        file_path = tempPath;
                    }
                }

                this.abs_path = Directory.GetCurrentDirectory() + "/" + file_path;
                // The chosen name does not exist at this point, so the default Create mode makes a
                // new file.
                fileStream = new FileStream(file_path, fileMode);
                stream = webResponse.GetResponseStream();


                byte[] bytes = new byte[1024]; //这是缓存的大小一般定义为byte[1024]
                int j = 0;
                int i = stream.Read(bytes, 0, bytes.Length); //Read方法将返回读入bytes 变量中的总字节数 
                // Read returns 0 at the end of the stream, which ends the loop.
                while (i > 0)
                {
                    if (released)
                    {
                        // The thrown TaskException passes through the finally block, which deletes
                        // the partial file; Exec then turns it into a failed result.
                        Error("下载已取消");
                    }

                    fileStream.Write(bytes, 0, i);
                    j += i;
                    Progress?.Invoke(j, length);
                    i = stream.Read(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                stream?.Close();
                fileStream?.Close();
                webResponse?.Close();
                // Only a released download has its file removed; other failures leave whatever was
                // written.
                if (released)
                {
                    if (status == Status.DOWNLOADING)
                    {
                        if (!string.IsNullOrEmpty(abs_path))
                        {
                            FileUtils.DeleteFile(abs_path);
                        }
                    }
                }

                status = Status.COMPLETED;
            }

            return abs_path;
        }

        private string GetFileName(string url)
        {
            // The query string and fragment are no part of the name.
            url = url.Split('?', '#')[0];
            int index = url.LastIndexOf("/");
            string suffix = "";
            if (index > 0)
            {
                suffix = url.Substring(index + 1, url.Length - index - 1);
            }

            if (string.IsNullOrEmpty(suffix))
            {
                suffix = PubParamUtils.getRandomStr(10);
            }

            return suffix;
        }

        /// <summary>
        /// Takes effect only at the next chunk check, so a download that has finished writing is
        /// not undone.
        /// </summary>
        public void Release()
        {
            this.released = true;
        }
    }
}
