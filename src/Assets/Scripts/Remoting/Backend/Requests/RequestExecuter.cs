/*
 * Sends UnityWebRequests and awaits them frame by frame, passing progress to an IProgressView.
 * RunApiRequest deserializes the response body from JSON into T, while RunGetFile returns the raw
 * bytes. Both attach the same certificate handler before sending.
 */
using Newtonsoft.Json;
using System;
using Numba.Awaiting;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using AsyncOperation = UnityEngine.AsyncOperation;

public static class RequestExecuter
{
    public static async Task<T> RunApiRequest<T>(UnityWebRequest request, IProgressView progressHandler = null) where T : class
    {
        request.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
        
        UnityWebRequestAsyncOperation async = request.SendWebRequest();

        // Awaiting WaitForEndOfFrame yields once per frame, so progress is reported at most once a
        // frame until the request finishes.
        while (async.isDone == false)
        {
            await new WaitForEndOfFrame();

            progressHandler?.SetProgressValue(async.progress);
        }

        // On a request error the message is reported and null is returned. The T : class
        // constraint is what allows the null return.
        if (async.webRequest.error != null)
        {
            progressHandler?.SetError(async.webRequest.error);
            request.Dispose();
            return null;
        }

        progressHandler?.SetProgressValue(1f);
        T result = null;

        // If JSON parsing fails, the exception is logged and reported and the method returns null.
        // The finally block disposes the request on success and on failure.
        try
        {
            result = JsonConvert.DeserializeObject<T>(request.downloadHandler.text);
        }
        catch(Exception ex)
        {
            Debug.LogException(ex);
            progressHandler?.SetError(ex.Message);
        }
        finally
        {
            request.Dispose();
        }
        
        return result;
    }

    public static async Task<byte[]> RunGetFile(UnityWebRequest request, IProgressView progressHandler)
    {
        request.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
        
        UnityWebRequestAsyncOperation async = request.SendWebRequest();

        while (async.isDone == false)
        {
            await new WaitForEndOfFrame();

            // Unlike in RunApiRequest, progressHandler is used here without a null check, so
            // callers must pass a handler.
            progressHandler.SetProgressValue(async.progress);
        }

        byte[] result;
        bool repeatRequest = false;

        if (async.webRequest.error != null)
        {
            result = null;
            repeatRequest = true;
        }
        else
        {
            result = async.webRequest.downloadHandler.data;
        }

        while (repeatRequest)
        {
            await new WaitForSecondsRealtime(0.1f);
            repeatRequest = false;
        }

        return result;
    }
}
