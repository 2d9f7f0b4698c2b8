# Stand-in for the openai-whisper speech recogniser, run as
#   python -m whisper <audio>... --model <m> --output_dir <d> --output_format json [--language <l>]
# Each file is decoded by ffmpeg (found on PATH) to 16 kHz mono WAV and recognised by Debian's
# pocketsphinx (pocketsphinx_continuous with the pocketsphinx-en-us model, the only language it
# has); <d>/<name>.json gets "text" and "language" (the one given, else "en") as whisper writes them.
import argparse, json, os, subprocess, sys, tempfile

parser = argparse.ArgumentParser(prog="whisper")
parser.add_argument("audio", nargs="+")
parser.add_argument("--model", default="small")
parser.add_argument("--output_dir", default=".")
parser.add_argument("--output_format", default="all", choices=["json", "all"])
parser.add_argument("--language")
args = parser.parse_args()

for audio in args.audio:
    with tempfile.TemporaryDirectory() as tmp:
        wav = os.path.join(tmp, "audio.wav")
        subprocess.run(["ffmpeg", "-nostdin", "-v", "error", "-y", "-i", audio, "-ar", "16000", "-ac", "1", wav],
                       check=True)
        rec = subprocess.run(["pocketsphinx_continuous", "-infile", wav],
                             stdout=subprocess.PIPE, stderr=subprocess.DEVNULL, text=True, check=True)
    text = " ".join(line.strip() for line in rec.stdout.splitlines() if line.strip())
    print(text)
    name = os.path.splitext(os.path.basename(audio))[0]
    os.makedirs(args.output_dir, exist_ok=True)
    with open(os.path.join(args.output_dir, name + ".json"), "w", encoding="utf-8") as f:
        json.dump({"text": " " + text, "language": args.language or "en"}, f)
