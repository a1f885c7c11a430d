/*
 * Loads a GPX file from a URI string and turns the first segment of its first track into a Mapsui
 * LineString of longitude/latitude points, reporting the outcome as an HTTP status code. LoadMap
 * runs the work off the calling thread. It keeps the last file name and result and reuses them for
 * a repeated name unless that result was a timeout. ParseGpxDataFromFile reads the file and tries
 * the GPX 1.0 reader, then the 1.1 reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using RalreRel.Helpers;
using RalreRel.Helpers.GpxSerialization;
using RalreRel.WebRequest;
using Geo.Gps;
using Geo.Gps.Serialization;
using Mapsui.Geometries;
using CallaDex;
using RalreRel.Services.Internal;
using RalreRel.Models;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.MapLoaderManager))]
namespace RalreRel.Services
{
    public class MapLoaderManager
    {
        private string LastRequest { get; set; }
        /// <summary>
        /// Result of the last call. It starts as BadRequest, so an empty name on the first call
        /// gets BadRequest from this cache.
        /// </summary>
        private (HttpStatusCode, LineString) LastRequestResult { get; set; }

        public MapLoaderManager()
        {
            LastRequest = string.Empty;
            LastRequestResult = (HttpStatusCode.BadRequest, null);
        }

        /// <summary>
        /// A read failure keeps the reader's status, and text that neither reader accepts gives
        /// UnsupportedMediaType. A parsed file gives OK.
        /// </summary>
        public static (HttpStatusCode, GpsData) ParseGpxDataFromFile(Uri parFileName)
        {
            Gpx10Serializer tmpGpx10Serializer = new Gpx10Serializer();
            Gpx11Serializer tmpGpx11Serializer = new Gpx11Serializer();
            GpsData tmpDatas = null;
            HttpStatusCode tmpStatusCode = FileHelper.GetFileContent(parFileName, out string tmpFileContent);
            if(HttpStatusCodeHelper.IsSuccessStatusCode(tmpStatusCode))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(tmpFileContent);
                MemoryStream tmpMemStream = new MemoryStream(bytes);
                StreamWrapper tmpStreamWrapper = new StreamWrapper(tmpMemStream);
                // Set before parsing so that it stands as the result unless a reader succeeds.
                tmpStatusCode = HttpStatusCode.UnsupportedMediaType;
                try
                {
                    if(tmpGpx10Serializer.CanDeSerialize(tmpStreamWrapper))
                    {
                        tmpDatas = tmpGpx10Serializer.DeSerialize(tmpStreamWrapper);
                        if (tmpDatas != null)
                            tmpStatusCode = HttpStatusCode.OK;
                    }
                }
                catch(Exception ex)
                {
                    System.Console.WriteLine("Failed to parse gpx file {0} using Gpx10Serializer, error is {1}", parFileName, ex.Message);
                    tmpDatas = null;
                }

                if(tmpDatas == null)
                {
                    try
                    {
                        // A fresh stream over the same bytes, because the 1.0 attempt may have
                        // moved the first stream's position.
                        tmpMemStream = new MemoryStream(bytes);
                        tmpStreamWrapper = new StreamWrapper(tmpMemStream);
                        if(tmpGpx11Serializer.CanDeSerialize(tmpStreamWrapper))
                        {
                            tmpDatas = tmpGpx11Serializer.DeSerialize(tmpStreamWrapper);
                            if (tmpDatas != null)
                                tmpStatusCode = HttpStatusCode.OK;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("Failed to parse gpx file {0} using Gpx11Serializer, error is {1}", parFileName, ex.Message);
                        tmpDatas = null;
                    }
                }
            }
            
            return (tmpStatusCode, tmpDatas);
        }

        private (HttpStatusCode, LineString) InternalLoadMap(string parFileName)
        {
            GpsData tmpDatas = null;
            LineString tmpLines = null;
            HttpStatusCode tmpStatusCode = HttpStatusCode.NotFound;

            Uri tmpUri = null;
            try
            {
                tmpUri = new Uri(parFileName);
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("Failed to create uri from filename {0}, error is {1}", parFileName, ex.Message);
                tmpStatusCode = HttpStatusCode.UnsupportedMediaType;
            }

            if(tmpUri != null)
            {
                (tmpStatusCode, tmpDatas) = ParseGpxDataFromFile(tmpUri);
            }

            // A GPX file without a track segment (only waypoints or routes) holds no line to show.
            if(tmpDatas != null && (tmpDatas.Tracks.Count == 0 || tmpDatas.Tracks[0].Segments.Count == 0))
            {
                tmpDatas = null;
                tmpStatusCode = HttpStatusCode.UnsupportedMediaType;
            }

            if(tmpDatas != null)
            {
                tmpLines = new LineString();
                // Only the first segment of the first track is drawn, and any other tracks and
                // segments are ignored.
                List<Fix> tmpPoints = tmpDatas.Tracks[0].Segments[0].Fixes;
                foreach(var oneFix in tmpPoints)
                {
                    // Mapsui points take X then Y, so longitude comes first.
                    tmpLines.Vertices.Add(new Point(oneFix.Coordinate.Longitude, oneFix.Coordinate.Latitude));
                }
            }

            return (tmpStatusCode, tmpLines);
        }

        public async Task<(HttpStatusCode StatusCode, LineString ElemList)> LoadMap(string parMapFileName)
        {
            // Any cached status other than a timeout is reused, failures included. For example, an
            // UnsupportedMediaType for a file comes back again without rereading it. The cache
            // check also runs before the empty-name check.
            if(parMapFileName == LastRequest && LastRequestResult.Item1 != HttpStatusCode.GatewayTimeout && LastRequestResult.Item1 != HttpStatusCode.RequestTimeout)
            {
                return LastRequestResult;
            }

            if(parMapFileName.Length == 0)
            {
                return (HttpStatusCode.BadRequest, null);
            }

            // Parsing runs on the thread pool, and the cache is updated only after it completes.
            var tmpResult = await Task.Run(() => 
            {
                return InternalLoadMap(parMapFileName);
            });
            LastRequest = parMapFileName;
            LastRequestResult = tmpResult;

            return tmpResult;
        }
    }
}
